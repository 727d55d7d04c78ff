/*
 * Handles GetTenantIdRequest through MediatR by fetching a Result<Guid> as JSON from the route the
 * request type builds from the tenant identifier. Any exception, including a non-success HTTP
 * status raised by GetFromJsonAsync or a JSON error, is logged and turned into an error result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Layout.TenantSelection;

public class GetTenantIdHandler : IRequestHandler<GetTenantIdRequest, Result<Guid>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetTenantIdHandler> _logger;

    public GetTenantIdHandler(
        HttpClient httpClient,
        ILogger<GetTenantIdHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Guid>> Handle(GetTenantIdRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var result = await _httpClient.GetFromJsonAsync<Result<Guid>>(GetTenantIdRequest.GetRoute(request.TenantIdentifier), cancellationToken);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetTenantIdRequest");

            return Result<Guid>.Error();
        }
    }
}
