/*
 * Backs the display of one comment, turning its type into a lowercase label and building a user's
 * avatar address from the URL template in injected HeaderSettings.
 */
using ClaimsManagement.Client.Infrastructure;
using ClaimsManagement.Shared.Features.Manage.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Manage.Shared.Comments;

[Authorize]
public partial class CommentTimeline
{
    [Parameter]
    public Guid? LastCommentId { get; set; }

    [Parameter]
    public Comment CommentData { get; set; }

    /// <summary>
    /// Query and Resolution get their own label; every other type falls back to "comment".
    /// </summary>
    private string CommentTypeToString(CommentType commentType) => commentType switch
    {
        CommentType.Query => "query",
        CommentType.Resolution => "resolution",
        _ => "comment",
    };

    /// <summary>
    /// string.Format puts the user id into the AvatarUrl template's placeholders.
    /// </summary>
    private string GetAvatar(Guid userId) => string.Format(HeaderSettings.AvatarUrl, userId);

    [Inject]
    private HeaderSettings HeaderSettings { get; set; }
}
