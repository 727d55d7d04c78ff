/*
 * Describes a request that adds a query comment to a claim or settlement and returns the stored
 * comment; a nested validator checks the comment text.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;

public record QueryClaimOrSettlementRequest(Guid ClaimOrSettlementId, string CommentText) : IRequest<Result<QueryClaimOrSettlementRequest.Comment>>
{
    public const string RouteTemplate = "api/query-claim-or-settlement/{claimOrSettlementId}";
    public const string RouteTemplateParameter = "{claimOrSettlementId}";

    /// <summary>
    /// Only the id goes into the route, and the comment text is not added to the URL.
    /// </summary>
    public static new string GetRoute(string claimOrSettlementId) =>
        RouteTemplate.Replace(RouteTemplateParameter, claimOrSettlementId);

    public record Comment(Guid Id, DateTimeOffset CreatedAt, Guid UserId, string UserName, string CommentText, CommentType CommentType, bool IsExternal);

    public class QueryClaimRequestValidator : AbstractValidator<QueryClaimOrSettlementRequest>
    {
        public QueryClaimRequestValidator()
        {
            RuleFor(x => x.CommentText).NotEmpty().WithMessage(Languages.Features.ManageClaim.Comments.CommentIsEmpty);
            // Both rules check CommentText: empty text fails the first rule, and text over 500
            // characters fails this one.
            RuleFor(x => x.CommentText).MaximumLength(500).WithMessage(Languages.Features.ManageClaim.Comments.CommentIsTooLong);
        }
    }
}
