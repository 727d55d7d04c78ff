/*
 * Request to delete one settlement by id, with a helper that builds its concrete route.
 */
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Manage.ManageSettlement;

public record DeleteSettlementRequest(Guid SettlementId) : IRequest<Result>
{
    public const string RouteTemplate = "api/settlement/{settlementId}";
    private const string RouteTemplateParameter = "{settlementId}";

    /// <summary>
    /// Replace puts the given text in place of the placeholder as is, so "abc" yields
    /// api/settlement/abc.
    /// </summary>
    public static string GetRoute(string settlementId) => RouteTemplate.Replace(RouteTemplateParameter, settlementId);
}
