// Stands in for the backend's notification fan-out: every notification stored pushes NotifyDealTrackOfAddition to its user over the hub.
using ClaimsManagement.Server.Store;
using Microsoft.AspNetCore.SignalR;

namespace ClaimsManagement.Server.Hubs;

public sealed class NotificationPusher(InMemoryStore store, IHubContext<NotificationsHub> hub, ILogger<NotificationPusher> logger) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken)
    {
        store.NotificationAdded += OnNotificationAdded;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        store.NotificationAdded -= OnNotificationAdded;
        return Task.CompletedTask;
    }

    private void OnNotificationAdded(NotificationEntity notification)
        => _ = PushAsync(notification);

    private async Task PushAsync(NotificationEntity notification)
    {
        var userKey = notification.UserKey.ToString();
        try
        {
            await hub.Clients.User(userKey).SendAsync(
                NotificationsHub.AdditionMethod,
                userKey,
                new HubNotification(
                    notification.Key.ToString(),
                    userKey,
                    (int)notification.Type,
                    notification.Text,
                    notification.Markdown,
                    notification.Created.UtcDateTime,
                    notification.ClientId,
                    notification.ClientName,
                    notification.Url,
                    notification.BroadcastToAll,
                    notification.Dismissed));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Pushing notification {Key} to {User} failed", notification.Key, userKey);
        }
    }
}
