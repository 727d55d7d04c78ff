/*
 * Holds one activity log entry for display: the constructor sets all seven properties at once, and
 * each stays settable afterwards.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Client.Features.Manage.Shared.Activity;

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
    /// Nullable, unlike Id, so an entry may carry no value here.
    /// </summary>
    public Guid? UrlData { get; set; }

    /// <summary>
    /// ActivityTile keeps the Id of the last entry in its array.
    /// </summary>
    public Guid Id { get; set; }

    public string ActivityMetaData { get; set; }
}
