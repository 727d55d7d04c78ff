/*
 * Classifies notifications by kind, from plain information to downloads and actionable ones.
 */
namespace ClaimsManagement.Shared.Features.Shared.Notifications;

public enum NotificationType
{
    Information,
    Success,
    Warning,
    Error,
    Download,
    Actionable
}
