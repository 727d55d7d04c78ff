/*
 * MediatR request listing agreements that may be added to a claim. It carries the agreement ids
 * already on the claim and an optional search term.
 */
using ClaimsManagement.Shared.Features.Manage.Shared;
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim;

public record GetValidAgreementsToAddToClaimRequest: IRequest<Result<Agreement[]>>
{
    public const string RouteTemplate = "api/get-agreements-to-add-to-claim";

    public List<string> AgreementIdsOnClaim { get; set; } = new();
    public Guid ClaimId { get; set; }
    public string? SearchTerm { get; set; }
}
