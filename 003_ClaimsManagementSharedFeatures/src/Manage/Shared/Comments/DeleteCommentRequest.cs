/*
 * A MediatR request to delete one comment of a claim, with a route builder for its URL.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Comments;

public record DeleteCommentRequest(Guid ClaimId, Guid CommentId) : IRequest<Result>
{
    public const string RouteTemplate = "api/delete-comment/{claimId}/{commentId}";
    private const string RouteTemplateParameter1 = "{claimId}";
    private const string RouteTemplateParameter2 = "{commentId}";

    /// <summary>
    /// Ids are inserted as given, without encoding, so GetRoute("7", "9") returns
    /// "api/delete-comment/7/9".
    /// </summary>
    public static string GetRoute(string claimId, string commentId)
    {
        return RouteTemplate
            .Replace(RouteTemplateParameter1, claimId)
            .Replace(RouteTemplateParameter2, commentId);
    }
}
