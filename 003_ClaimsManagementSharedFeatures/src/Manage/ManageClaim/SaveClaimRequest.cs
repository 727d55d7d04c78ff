/*
 * MediatR request for saving a claim, with a validator that runs the claim's own
 * ClaimToSaveValidator on it.
 */
using ClaimsManagement.Shared.Features.Manage.ManageClaim.ClaimAgreementDetails;
using ClaimsManagement.Languages.Features.ManageClaim;
using FluentValidation.Results;
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim;

public record SaveClaimRequest(
    ClaimToSave Claim
    )
    : IRequest<Result>
{
    public const string RouteTemplate = @"api/save-claim";
}

public class SaveClaimRequestValidator : AbstractValidator<SaveClaimRequest>
{
    public SaveClaimRequestValidator()
    {
        // SetValidator reports the nested rule failures under the Claim property path.
        RuleFor(x => x.Claim)
            .SetValidator(new ClaimToSave.ClaimToSaveValidator());
    }
}
