using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using ClaimsManagement.Languages.Features.ManageClaim;

/// <summary>
/// Continue workflow request
/// </summary>
public record ContinueWorkflowRequest(
    Guid ClaimOrSettlementId,
    string CommentText) : IRequest<Result<Comment>>
{
    /// <summary>
    /// Endpoint route
    /// </summary>
    public const string RouteTemplate = "api/continue-workflow/{claimOrSettlementId}";

    /// <summary>
    /// Endpoint route parameter
    /// </summary>
    private const string RouteTemplateParameter = "{claimOrSettlementId}";
    
    /// <summary>
    /// Gets endpoint route
    /// </summary>
    /// <param name="claimOrSettlementId">Claim or settlement id</param>
    public static string GetRoute(string claimOrSettlementId) =>
        RouteTemplate.Replace(RouteTemplateParameter, claimOrSettlementId);

    /// <summary>
    /// Request validator
    /// </summary>
    public class ContinueWorkflowRequestValidator : AbstractValidator<ContinueWorkflowRequest>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ContinueWorkflowRequestValidator"/>.
        /// </summary>
        public ContinueWorkflowRequestValidator()
        {
            // NotEmpty rejects null, an empty string and whitespace-only text, so a comment of
            // spaces fails here with the empty-comment message.
            RuleFor(x => x.CommentText)
                .NotEmpty()
                .WithMessage(Comments.CommentIsEmpty);
            
            // A separate rule keeps its own too-long message. MaximumLength allows null, so a null
            // comment fails only the rule above. Exactly 500 characters passes and 501 fails.
            RuleFor(x => x.CommentText)
                .MaximumLength(500)
                .WithMessage(Comments.CommentIsTooLong);
        }
    }
}
