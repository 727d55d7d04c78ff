/*
 * Fetches the tenant's properties from a fixed API path. It returns them in a new successful
 * Result, or an error Result on any failure.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.Shared;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.PermissionGroups.Shared;
public class RetrieveTenantPropertiesHandler : IRequestHandler<RetrieveTenantPropertiesRequest, Result<RetrieveTenantPropertiesRequest.TenantProperties>>
{
    private HttpClient _httpClient;
    private ILogger<RetrieveTenantPropertiesHandler> _logger;
    public RetrieveTenantPropertiesHandler(HttpClient httpClient, ILogger<RetrieveTenantPropertiesHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }
    public async Task<Result<RetrieveTenantPropertiesRequest.TenantProperties>> Handle(RetrieveTenantPropertiesRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The path is a literal rather than coming from a GetRoute helper, and nothing from
            // the request object is sent.
            var response = await _httpClient.GetAsync("api/permission-group/tenant-properties", cancellationToken);
            if(response.IsSuccessStatusCode)
                return Result<RetrieveTenantPropertiesRequest.TenantProperties>.Success((await response.Content.ReadFromJsonAsync<Result<RetrieveTenantPropertiesRequest.TenantProperties>>(cancellationToken: cancellationToken)).Payload);
            else
                return Result<RetrieveTenantPropertiesRequest.TenantProperties>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error dispatching {nameof(RetrieveTenantPropertiesRequest)}");
            return Result<RetrieveTenantPropertiesRequest.TenantProperties>.Error();
        }
    }
}
