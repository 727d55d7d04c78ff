using ClaimsManagement.Client.Extensions;
using ClaimsManagement.Client.Features.Layout.TenantSelection;
using Microsoft.AspNetCore.Components;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;

namespace ClaimsManagement.Client.HttpHandlers;

/// <summary>
/// Adds the x-tenant-key header to outgoing calls and caches the id of the last tenant resolved.
/// </summary>
public class TenantAccessHandler : DelegatingHandler
{
    private readonly NavigationManager _navManager;
    private readonly ITenantService _tenantService;
    private string? _tenantIdentifier;
    private Guid _tenantId = Guid.Empty;

    public TenantAccessHandler(NavigationManager navManager,
        ITenantService tenantService)
    {
        _navManager = navManager;
        _tenantService = tenantService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var tenantIdentifier = _navManager.GetActiveTenantIdentifier();

        // An inherited tenant header is also removed when no tenant is in the URL.
        if (string.IsNullOrEmpty(tenantIdentifier) || request.RequestUri.AbsolutePath.Contains("api/permissions-service"))
        {
            // If sending a request to the permissions service but outside of the context of a tenant, we should
            // remove the tenant key. Otherwise we would end up retrieving the viewable tenants for the given user
            // in the context of a single given tenant.
            request.Headers.Remove("x-tenant-key");
            return await base.SendAsync(request, cancellationToken);
        }

        if (_tenantId != Guid.Empty && tenantIdentifier == _tenantIdentifier)
        {
            // If the identifier of the tenant hasn't changed, we can reuse the same id again rather than
            // calling the server's endpoint again
            request.Headers.Add("x-tenant-key", _tenantId.ToString());
            return await base.SendAsync(request, cancellationToken);
        }
        // The call that resolves the tenant id goes out without a header; adding one here would
        // recurse into GetTenantId.
        if (request.RequestUri.AbsolutePath == $"/{GetTenantIdRequest.GetRoute(tenantIdentifier)}")
        {
            return await base.SendAsync(request, cancellationToken);
        }
        
        // Only a successful lookup replaces the cache, so a changed tenant identifier triggers a
        // fresh lookup.
        var tenantId = await _tenantService.GetTenantId(tenantIdentifier);
        _tenantId = tenantId;
        _tenantIdentifier = tenantIdentifier;
        request.Headers.Add("x-tenant-key", tenantId.ToString());

        return await base.SendAsync(request, cancellationToken);
    }
}
