using System;
using System.Collections.Generic;
using System.Linq;
using MediatR;

namespace ClaimsManagement.Shared.Features.Shared.Notifications;

/// <summary>
/// Request to retrieve the recent list of unread notifications.
/// </summary>
public record GetNotificationsRequest : IRequest<Result<PagedResult<NotificationModel>>>
{
    public const string RouteTemplate = "api/notifications";
}

public class NotificationModel
{
    public string Key { get; set; }
    public string UserKey { get; set; }
    public DateTimeOffset Created { get; set; }
    public DateTimeOffset? Completed { get; set; }
    public NotificationType Type { get; set; }
    public string Text { get; set; }
    public string Url { get; set; }

    /// <summary>
    /// If set, this notification contains a Markdown body that will be rendered if the user opens the notification.
    /// </summary>
    public string Markdown { get; set; }

    /// <summary>
    /// If set, this notification belongs to the provided client and should only be displayed for users with access to that client's data.
    /// </summary>
    public string ClientId { get; set; }
    public string ClientName { get; set; }

    public bool BroadcastToAll { get; set; }
}

public class PagedResult<T>
{
    /// <summary>
    /// Parameterless constructor for serializers; it starts with a count of zero and an empty
    /// array, so Items is never null after construction.
    /// </summary>
    public PagedResult() : this(0, Array.Empty<T>()) { }
    private PagedResult(int count, IEnumerable<T> items)
    {
        // These checks run only through the constructors, because the public setters can still
        // assign a negative Count or a null Items afterwards.
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count));

        if (items == null)
            throw new ArgumentNullException(nameof(items));

        Count = count;
        // Copies the sequence into an array, so later changes to the source do not reach this
        // result.
        Items = items.ToArray();
    }

    public int Count { get; set; }

    public T[] Items { get; set; }
}
