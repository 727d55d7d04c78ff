/*
 * Command subscribing to a claim or settlement, with a helper that turns the route template into a
 * concrete path such as "api/manage-subscribe/7".
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Subscribe;

public record SubscribeToClaimOrSettlementRequest(Guid ClaimId) : IRequest<Result>
{
    public const string RouteTemplate = "api/manage-subscribe/{claimId}";
    private const string RouteTemplateParameter = "{claimId}";

    public static string GetRoute(string claimId)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, claimId);
    }
}
