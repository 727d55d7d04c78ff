/*
 * Defines a MediatR request that sends claim generation criteria to a fixed route and gets back a
 * boolean result.
 */
namespace ClaimsManagement.Shared.Features.Generate.GenerateClaim;

using MediatR;

public record CheckDuplicateClaimNamesOnGenerateRequest(
    ClaimGenerationCriteria Criteria
) : IRequest<Result<bool>>
{
    public const string RouteTemplate = "api/check-duplicate-names-on-generate";
}
