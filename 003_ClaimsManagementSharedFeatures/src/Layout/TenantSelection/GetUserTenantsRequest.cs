/*
 * A MediatR request with no input data whose handler answers with a Result holding a UserTenant
 * array; nested records describe each tenant and its default currency.
 */
using System;
using System.Security.Claims;

using MediatR;

namespace ClaimsManagement.Shared.Features.Layout.TenantSelection;

public class GetUserTenantsRequest : IRequest<Result<GetUserTenantsRequest.UserTenant[]>> {
    /// <summary>
    /// The route template for the API endpoint.
    /// </summary>
    public const string RouteTemplate = "api/user-tenants";
    /// <summary>
    /// Nested records are named with the outer class outside it, as in the IRequest type argument
    /// above.
    /// </summary>
    public record UserTenant(
        Guid Key,
        string Name,
        bool ShowSettlementsInsteadOfClaims,
        DefaultCurrency DefaultCurrency,
        string TenantIdentifier,
        bool EnableAutoScheduling);
    public record DefaultCurrency(
        Guid Id,
        string Code,
        string Symbol,
        string Description);
}
