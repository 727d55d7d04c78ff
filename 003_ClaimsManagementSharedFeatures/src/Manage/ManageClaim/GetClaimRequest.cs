/*
 * MediatR request fetching one claim by id as a MappedClaimOrSettlement. It uses the same route
 * template as the delete request, and GetRoute substitutes the id string.
 */
using ClaimsManagement.Shared.Features.Manage.Shared;
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim;

public record GetClaimRequest(Guid ClaimId) : IRequest<Result<MappedClaimOrSettlement>>
{
    public const string RouteTemplate = "api/claim/{claimId}";
    private const string RouteTemplateParameter = "{claimId}";
    public static string GetRoute(string claimId) => RouteTemplate.Replace(RouteTemplateParameter, claimId);
}
