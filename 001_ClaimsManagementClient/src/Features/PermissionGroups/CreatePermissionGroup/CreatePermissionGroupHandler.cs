/*
 * Sends a create-permission-group request to the server as JSON through MediatR and returns the
 * new group's Guid wrapped in a Result. The response body is read as a Result<Guid>, but only its
 * Payload is kept and rewrapped as Success, so a 2xx reply counts as success whatever status its
 * body carries.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.PermissionGroups.CreatePermissionGroup;

public class CreatePermissionGroupHandler : IRequestHandler<CreatePermissionGroupRequest, Result<Guid>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CreatePermissionGroupHandler> _logger;

    public CreatePermissionGroupHandler(HttpClient httpClient, ILogger<CreatePermissionGroupHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<Guid>> Handle(CreatePermissionGroupRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/create-permission-group", request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken);
                return Result<Guid>.Success(result.Payload);
            }
            // For non-2xx replies, any details the server sent are dropped and the caller sees a
            // bare Error.
            return Result<Guid>.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching CreatePermissionGroupRequest");
            return Result<Guid>.Error();
        }
    }
}
