/*
 * Request to mark one settlement as posted, answered with a result carrying a boolean or a string.
 */
using ClaimsManagement.Shared.Features.Manage.Shared;

namespace ClaimsManagement.Shared.Features.Manage.ManageSettlement;

public record MarkSettlementAsPostedRequest(Guid SettlementId) : IRequest<Result<bool, string>>
{
    public const string RouteTemplate = "api/settlement/{settlementId}/post";
    private const string RouteTemplateParameter = "{settlementId}";

    /// <summary>
    /// For example, "abc" becomes api/settlement/abc/post, since only the placeholder part is
    /// replaced.
    /// </summary>
    public static string GetRoute(string settlementId) => RouteTemplate.Replace(RouteTemplateParameter, settlementId);
}
