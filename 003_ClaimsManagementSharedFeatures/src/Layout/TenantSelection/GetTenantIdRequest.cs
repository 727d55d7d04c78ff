/*
 * Defines a MediatR request that resolves a tenant identifier to a Guid result, and builds its API
 * route, for example GetRoute("t1") giving "api/get-tenant-id/t1".
 */
using MediatR;

// ReSharper disable once CheckNamespace
namespace ClaimsManagement.Shared.Features.Layout.TenantSelection
{
    public record GetTenantIdRequest(string TenantIdentifier) : IRequest<Result<Guid>>
    {
        public const string RouteTemplate = $"api/get-tenant-id/{RouteTemplateParameter}";

        private const string RouteTemplateParameter = "{tenantIdentifier}";

        /// <summary>
        /// Swaps every "{tenantIdentifier}" placeholder in the template for the given value.
        /// </summary>
        public static string GetRoute(string tenantIdentifier) =>
            RouteTemplate.Replace(RouteTemplateParameter, tenantIdentifier);
    }
}
