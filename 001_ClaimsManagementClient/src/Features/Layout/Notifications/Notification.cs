/*
 * Holds one notification as it arrives from the SignalR hub: target user, text and markdown,
 * creation time, source client, link and flags. NotificationService checks ClientId and
 * BroadcastToAll to decide whether to show it, then passes the whole object to browser JavaScript.
 */
namespace ClaimsManagement.Client.Features.Layout.Notifications;

public class Notification
{
    public Notification(string key, string userKey, NotificationType type, string text, string markdown, DateTime created, string clientId, string clientName, string url, bool broadcastToAll, bool dismissed)
    {
        Key = key;
        UserKey = userKey;
        Type = type;
        Text = text;
        Markdown = markdown;
        Created = created;
        ClientId = clientId;
        ClientName = clientName;
        Url = url;
        BroadcastToAll = broadcastToAll;
        Dismissed = dismissed;
    }

    public string Key { get; set; }
    public string UserKey { get; set; }
    public NotificationType Type { get; set; }
    public string Text { get; set; }
    public string Markdown { get; set; }
    public DateTime Created { get; set; }
    public string ClientId { get; set; }
    public string ClientName { get; set; }
    public string Url { get; set; }
    /// <summary>
    /// When true, the notification is shown even if ClientId differs from the client id configured
    /// for this application.
    /// </summary>
    public bool BroadcastToAll { get; set; }
    public bool Dismissed { get; set; }
}
