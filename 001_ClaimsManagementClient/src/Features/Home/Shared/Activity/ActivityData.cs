/*
 * Holds one activity log entry as a settable data object: its time, event type, item, person,
 * optional link identifier, own identifier and a metadata string.
 */
using System;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Client.Features.Home.Shared.Activity;

public class ActivityData
{
    public ActivityData(DateTimeOffset timeStamp, ActivityLogEvent type, string item, string person, Guid? urlData, Guid id, string activityMetaData)
    {
        TimeStamp = timeStamp;
        Type = type;
        Item = item;
        Person = person;
        UrlData = urlData;
        Id = id;
        ActivityMetaData = activityMetaData;
    }

    public DateTimeOffset TimeStamp { get; set; }

    public ActivityLogEvent Type { get; set; }

    public string Item { get; set; }

    public string Person { get; set; }

    /// <summary>
    /// Nullable, unlike Id, so an entry can carry no link target.
    /// </summary>
    public Guid? UrlData { get; set; }

    public Guid Id { get; set; }

    public string ActivityMetaData { get; set; }
}
