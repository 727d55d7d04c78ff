using ClaimsManagement.Shared.Features.Manage.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using General = ClaimsManagement.Languages.General.General;

namespace ClaimsManagement.Client.Features.Manage.Shared.Comments;

/// <summary>
/// One comment beside its CommentTimeline marker: author, type, internal marker, text and age, and
/// a delete action on the signed-in user's own comments.
/// </summary>
[Authorize]
public partial class CommentText
{
    [Parameter]
    public Comment CommentData { get; set; } = null!;

    [Parameter]
    public Guid? UserId { get; set; }

    /// <summary>
    /// The last comment gets less bottom space, as its timeline has no connector line below it.
    /// </summary>
    [Parameter]
    public Guid? LastCommentId { get; set; }

    /// <summary>
    /// When the internal comments flag is off every comment counts as external, so no marker is
    /// shown.
    /// </summary>
    [Parameter]
    public bool InternalCommentsEnabled { get; set; }

    /// <summary>
    /// Receives the comment's id; the owner opens its delete confirmation for it.
    /// </summary>
    [Parameter]
    public EventCallback<Guid> OpenConfirmDeleteModal { get; set; }

    private bool IsOwnComment => UserId == CommentData.UserId;

    /// <summary>
    /// Plain comments carry no label; queries and their resolutions are named.
    /// </summary>
    private string? CommentTypeLabel => CommentData.CommentType switch
    {
        CommentType.Query => General.Query,
        CommentType.Resolution => General.QueryResolution,
        _ => null,
    };

    private string CommentTypeToString(CommentType commentType) => commentType switch
    {
        CommentType.Query => "query",
        CommentType.Resolution => "resolution",
        _ => "comment",
    };

    private Task DeleteClicked() => OpenConfirmDeleteModal.InvokeAsync(CommentData.Id);
}
