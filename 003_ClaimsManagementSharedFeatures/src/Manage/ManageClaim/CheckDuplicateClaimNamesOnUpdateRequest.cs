/*
 * MediatR request sending a claim to save; its handler answers with a Result of bool.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim;

public record CheckDuplicateClaimNamesOnUpdateRequest(ClaimToSave Claim): IRequest<Result<bool>>
{
    public const string RouteTemplate = "api/check-duplicate-names-on-update";
}
