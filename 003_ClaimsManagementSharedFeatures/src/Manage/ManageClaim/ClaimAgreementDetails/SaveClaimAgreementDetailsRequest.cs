/*
 * MediatR request that wraps a ClaimAgreementDetailsModel for saving, with a validator that hands
 * that model to its nested validator.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim.ClaimAgreementDetails;

public record SaveClaimAgreementDetailsRequest(
    ClaimAgreementDetailsModel ClaimAgreementDetails
    )
    : IRequest<Result>
{
    public const string RouteTemplate = @"api/save-claim-erp-column-values";
}

/// <summary>
/// This shares its name with the validator nested in the model class, but it validates the whole
/// request and reuses the model's rules through SetValidator.
/// </summary>
public class ClaimAgreementDetailsModelValidator : AbstractValidator<SaveClaimAgreementDetailsRequest>
{
    public ClaimAgreementDetailsModelValidator()
    {
        RuleFor(x => x.ClaimAgreementDetails)
            .SetValidator(new ClaimAgreementDetailsModel.ClaimAgreementDetailsModelValidator());
    }
}
