/*
 * MediatR request marking a claim as posted, answered with a Result of bool and string. GetRoute
 * yields e.g. "api/claim/abc/post".
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim;

public record MarkClaimAsPostedRequest(Guid ClaimId) : IRequest<Result<bool, string>>
{
    public const string RouteTemplate = "api/claim/{claimId}/post";
    private const string RouteTemplateParameter = "{claimId}";
    public static string GetRoute(string claimId) => RouteTemplate.Replace(RouteTemplateParameter, claimId);
}
