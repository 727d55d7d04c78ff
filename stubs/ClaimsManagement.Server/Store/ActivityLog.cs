// Stands in for the backend's activity log and notification writer: every change leaves an activity line, subscribers get notified.
using System.Text;
using System.Text.Json;
using ClaimsManagement.Shared.Attributes;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Features.Shared.Notifications;

namespace ClaimsManagement.Server.Store;

public static class ActivityLog
{
    private static readonly JsonSerializerOptions MetadataJson = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Appends an activity line for the tenant. metadata is any object (anonymous is fine), stored
    /// as its camelCase JSON, e.g. new { oldStatus = (int)ClaimStatus.Draft, newStatus = (int)ClaimStatus.Open }.
    /// When item is given, the line names it and the item's subscribers (other than the actor) get
    /// a notification for visible events.
    /// </summary>
    public static ActivityEntryEntity LogActivity(
        this StoreData data,
        Guid tenantKey,
        Guid? userKey,
        ActivityLogEvent activityEvent,
        ClaimOrSettlementEntity? item = null,
        object? metadata = null,
        string? urlData = null)
    {
        var entry = new ActivityEntryEntity
        {
            Id = Guid.NewGuid(),
            TenantKey = tenantKey,
            UserKey = userKey,
            UserName = userKey is { } key ? data.FindUser(key)?.Name : null,
            Event = activityEvent,
            Timestamp = DateTimeOffset.UtcNow,
            JsonPayload = metadata is null ? "{}" : JsonSerializer.Serialize(metadata, metadata.GetType(), MetadataJson),
            ClaimOrSettlementId = item?.Id,
            ClaimOrSettlementName = item?.Name,
            UrlData = urlData,
        };
        data.Activities.Add(entry);

        if (item is not null && activityEvent.GetCustomAttribute<VisibilityAttribute>() is { IsVisible: true })
        {
            var text = $"{entry.UserName ?? "System"}: {Words(activityEvent.ToString())} – {item.Name}";
            foreach (var subscriber in item.SubscriberUserIds.Where(s => s != userKey))
            {
                data.AddNotification(subscriber, NotificationType.Information, text, ItemUrl(data, item));
            }
        }

        return entry;
    }

    /// <summary>Appends a notification for one user; InMemoryStore.Write then pushes it over the hub.</summary>
    public static NotificationEntity AddNotification(
        this StoreData data,
        Guid userKey,
        NotificationType type,
        string text,
        string? url = null,
        string? markdown = null)
    {
        var notification = new NotificationEntity
        {
            Key = Guid.NewGuid(),
            UserKey = userKey,
            Created = DateTimeOffset.UtcNow,
            Type = type,
            Text = text,
            Url = url,
            Markdown = markdown,
            ClientId = data.NotificationClientId,
            ClientName = data.NotificationClientName,
        };
        data.Notifications.Add(notification);
        return notification;
    }

    /// <summary>Browser path of a claim or settlement page: /{tenantIdentifier}/claim|settlement/{id}.</summary>
    public static string ItemUrl(StoreData data, ClaimOrSettlementEntity item)
        => $"/{data.FindTenant(item.TenantKey)?.TenantIdentifier}/{(item.IsSettlement ? "settlement" : "claim")}/{item.Id}";

    /// <summary>"ClaimWorkflowContinued" → "Claim workflow continued".</summary>
    private static string Words(string pascal)
    {
        var text = new StringBuilder();
        foreach (var c in pascal)
        {
            if (char.IsUpper(c) && text.Length > 0)
            {
                text.Append(' ').Append(char.ToLowerInvariant(c));
            }
            else
            {
                text.Append(c);
            }
        }

        return text.ToString();
    }
}
