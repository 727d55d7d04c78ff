/*
 * Command removing a subscription to a claim or settlement; its route helper replaces the id
 * placeholder, so "7" gives "api/manage-unsubscribe/7".
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Subscribe;

public record UnsubscribeFromClaimOrSettlementRequest(Guid ClaimId) : IRequest<Result>
{
    public const string RouteTemplate = "api/manage-unsubscribe/{claimId}";
    private const string RouteTemplateParameter = "{claimId}";

    public static string GetRoute(string claimId)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, claimId);
    }
}
