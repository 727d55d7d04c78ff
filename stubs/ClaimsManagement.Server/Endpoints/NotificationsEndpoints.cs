// Stands in for the backend's notifications API: the caller's undismissed notifications and dismissing them.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Shared.Notifications;
using ClaimsManagement.Shared.Infrastructure.Notifications;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>Not tenant-scoped: notifications belong to the user. New ones are pushed by NotificationPusher.</summary>
public static class NotificationsEndpoints
{
    public static RouteGroupBuilder MapNotificationsEndpoints(this RouteGroupBuilder api)
    {
        api.MapGet("notifications", (ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
        {
            var items = data.Notifications
                .Where(n => n.UserKey == caller.UserKey && !n.Dismissed)
                .OrderByDescending(n => n.Created)
                .Select(n => new NotificationModel
                {
                    Key = n.Key.ToString(),
                    UserKey = n.UserKey.ToString(),
                    Created = n.Created,
                    Completed = n.Completed,
                    Type = n.Type,
                    Text = n.Text,
                    Url = n.Url!,
                    Markdown = n.Markdown!,
                    ClientId = n.ClientId,
                    ClientName = n.ClientName,
                    BroadcastToAll = n.BroadcastToAll,
                })
                .ToArray();
            return new PagedResult<NotificationModel> { Count = items.Length, Items = items };
        })));

        // Status only: marks all (dismissAll) or the listed notifications of the caller dismissed.
        api.MapPost("notifications/dismiss", (DismissNotificationsRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var model = request.DismissNotificationsModel;
            store.Write(data => DismissNotifications(data, caller.UserKey, model.DismissAll ? null : model.NotificationKeys ?? []));
            return ApiResults.Done();
        });

        return api;
    }

    /// <summary>Dismisses the user's notifications: the listed keys, or all when keys is null.</summary>
    public static void DismissNotifications(StoreData data, Guid userKey, IReadOnlyCollection<Guid>? keys)
    {
        foreach (var notification in data.Notifications.Where(n => n.UserKey == userKey && (keys is null || keys.Contains(n.Key))))
        {
            notification.Dismissed = true;
        }
    }
}
