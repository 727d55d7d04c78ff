/*
 * MediatR request to assign one category to a list of agreement IDs, answered with a Result
 * holding a Guid, plus its FluentValidation rules.
 */
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.AgreementsListing.Shared;
public record GenerateCategorizeBulkActionRequest(
    string Category,
    List<string> AgreementIds
) : IRequest<Result<Guid>>
{
    public const string RouteTemplate = "api/generate-bulk-action-request";
}

public class GenerateCategorizeBulkActionRequestValidator : AbstractValidator<GenerateCategorizeBulkActionRequest>
{
    public GenerateCategorizeBulkActionRequestValidator()
    {
        // WithMessage attaches only to NotEmpty, so a null list fails both rules and also reports
        // NotNull's default message.
        RuleFor(x => x.AgreementIds)
            .NotNull()
            .NotEmpty()
            .WithMessage(ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing.AgreementsEmptyMessage);

        // Only the exact empty string fails; null and whitespace-only categories pass this rule.
        RuleFor(x => x.Category)
            .Must(x => x != string.Empty)
            .WithMessage(ClaimsManagement.Languages.Features.AgreementsListing.AgreementsListing.CategoryRequiredMessage);
    }
}
