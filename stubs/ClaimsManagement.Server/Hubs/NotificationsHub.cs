// Stands in for the backend's notifications hub (SignalR at /hubs/notifications): pushes NotifyDealTrackOfAddition to a user.
using ClaimsManagement.Server.Endpoints;
using ClaimsManagement.Server.Store;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace ClaimsManagement.Server.Hubs;

/// <summary>
/// Clients connect with the access token from api/user-access-token (access_token query on the
/// socket); SignalR users are identified by the token's user_key (UserKeyIdProvider).
/// </summary>
[Authorize]
public class NotificationsHub(InMemoryStore store) : Hub
{
    public const string Path = "/hubs/notifications";

    /// <summary>Server → client method: (string userKey, notification).</summary>
    public const string AdditionMethod = "NotifyDealTrackOfAddition";

    /// <summary>Client → server when the user clears all notifications: dismiss them all.</summary>
    public void NotifyDealTrackOfRemoval()
    {
        if (Guid.TryParse(Context.UserIdentifier, out var userKey))
        {
            store.Write(data => NotificationsEndpoints.DismissNotifications(data, userKey, keys: null));
        }
    }
}

/// <summary>SignalR user id = the user_key claim, so Clients.User(userKey) reaches all of a user's connections.</summary>
public class UserKeyIdProvider : IUserIdProvider
{
    public string? GetUserId(HubConnectionContext connection)
        => connection.User?.FindFirst("user_key")?.Value;
}

/// <summary>The notification as the client's Notification class reads it (camelCase, type as number).</summary>
public record HubNotification(
    string Key,
    string UserKey,
    int Type,
    string Text,
    string? Markdown,
    DateTime Created,
    string ClientId,
    string ClientName,
    string? Url,
    bool BroadcastToAll,
    bool Dismissed);
