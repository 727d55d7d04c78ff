/*
 * Fetches the current tenant's details from the server with a GET to the tenant-details endpoint
 * and returns them as a Result. Nothing from the request object is sent; it only routes the call
 * to this handler through MediatR. A failed status code gives an Error result, and exceptions are
 * logged and also become an Error.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.SettingsHierarchy;
using MediatR;

namespace ClaimsManagement.Client.Features.SettingsHierarchy;

public class GetTenantDetailsHandler : IRequestHandler<GetTenantDetailsRequest, Result<GetTenantDetailsRequest.TenantDetails>>
{
    private HttpClient _httpClient;
    private ILogger<GetTenantDetailsHandler> _logger;

    public GetTenantDetailsHandler(HttpClient httpClient, ILogger<GetTenantDetailsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<GetTenantDetailsRequest.TenantDetails>> Handle(GetTenantDetailsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var httpResult = await _httpClient.GetAsync($"api/tenant-details", cancellationToken);
            if (httpResult.IsSuccessStatusCode)
            {
                // The body is read as the server's Result wrapper, and only its Payload is
                // rewrapped as a new Success.
                return Result<GetTenantDetailsRequest.TenantDetails>.Success((await httpResult.Content.ReadFromJsonAsync<Result<GetTenantDetailsRequest.TenantDetails>>(cancellationToken)).Payload);
            }
            else
            {
                return Result<GetTenantDetailsRequest.TenantDetails>.Error();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetTenantDetailsRequest");
            return Result<GetTenantDetailsRequest.TenantDetails>.Error();
        }
    }
}
