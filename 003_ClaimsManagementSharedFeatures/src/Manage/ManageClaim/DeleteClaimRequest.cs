/*
 * MediatR request to delete a claim by id. GetRoute substitutes the id string, e.g. "abc" gives
 * "api/claim/abc".
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim;

public record DeleteClaimRequest(Guid ClaimId) : IRequest<Result>
{
    public const string RouteTemplate = "api/claim/{claimId}";
    private const string RouteTemplateParameter = "{claimId}";
    public static string GetRoute(string claimId) => RouteTemplate.Replace(RouteTemplateParameter, claimId);
}
