/*
 * Handles GetUserTenantsRequest through MediatR by fetching the current user's tenants as a JSON
 * Result from "api/user-tenants". The path is relative, so it resolves against the HttpClient's
 * base address. Any exception, including a non-success status or malformed JSON, is logged and
 * returned as an error result rather than thrown to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using System.Net.Http.Json;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;

namespace ClaimsManagement.Client.Features.Layout.TenantSelection;

public class GetUserTenantsHandler : IRequestHandler<GetUserTenantsRequest, Result<GetUserTenantsRequest.UserTenant[]>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetUserTenantsHandler> _logger;

    public GetUserTenantsHandler(
        HttpClient httpClient,
        ILogger<GetUserTenantsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<GetUserTenantsRequest.UserTenant[]>> Handle(GetUserTenantsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var result = await _httpClient.GetFromJsonAsync<Result<GetUserTenantsRequest.UserTenant[]>>("api/user-tenants", cancellationToken);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetUserTenantsRequest");

            return Result<GetUserTenantsRequest.UserTenant[]>.Error();
        }
    }
}
