/*
 * Command to halt the workflow of a claim or settlement, carrying a required comment that the
 * nested validator checks, plus a route builder and a record describing a stored comment with its
 * author and type.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using Languages.Features.ManageClaim;

public record StopWorkflowRequest(Guid ClaimOrSettlementId, string CommentText) : IRequest<Result>
{
    public const string RouteTemplate = "api/stop-workflow/{claimOrSettlementId}";
    private const string RouteTemplateParameter = "{claimOrSettlementId}";

    public static string GetRoute(string claimOrSettlementId)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, claimOrSettlementId);
    }

    public record Comment(
        Guid Id,
        DateTimeOffset CreatedAt,
        Guid UserId,
        string UserName,
        string CommentText,
        CommentType CommentType);

    public class StopWorkflowRequestValidator : AbstractValidator<StopWorkflowRequest>
    {
        public StopWorkflowRequestValidator()
        {
            // NotEmpty also rejects null and whitespace-only text, reporting the empty-comment
            // message.
            RuleFor(x => x.CommentText)
                .NotEmpty()
                .WithMessage(Comments.CommentIsEmpty);

            // This is a separate rule, so a 501-character comment fails only here, while null text
            // passes it.
            RuleFor(x => x.CommentText)
                .MaximumLength(500)
                .WithMessage(Comments.CommentIsTooLong);
        }
    }
}
