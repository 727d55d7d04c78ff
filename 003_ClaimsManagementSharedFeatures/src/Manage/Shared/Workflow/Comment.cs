namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

/// <summary>
/// Workflow comment
/// </summary>
public record Comment(
    Guid Id,
    DateTimeOffset CreatedAt,
    Guid UserId,
    string UserName,
    string CommentText,
    CommentType CommentType);
