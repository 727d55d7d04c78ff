/*
 * Notification categories with explicit integer values 0 to 5, fixing each member's number.
 */
using System.Text.Json.Serialization;

namespace ClaimsManagement.Client.Features.Layout.Notifications
{
    public enum NotificationType
    {
        Information = 0,
        Success = 1,
        Warning = 2,
        Error = 3,
        Download = 4,
        Actionable = 5
    }
}
