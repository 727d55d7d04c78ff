/*
 * Asks the server to start generating an ERP download and returns the Guid from the server's
 * response, wrapped in a Result. The request is sent as a JSON POST. A non-success status returns
 * an error at once, and any exception is logged and also becomes an error.
 */
using ClaimsManagement.Shared.Features.Manage.Shared.Files;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files;

using Shared = ClaimsManagement.Shared;

public class GenerateErpDownloadRequestHandler : IRequestHandler<GenerateErpDownloadRequest, Shared.Result<Guid>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GenerateErpDownloadRequestHandler> _logger;

    public GenerateErpDownloadRequestHandler(HttpClient httpClient, ILogger<GenerateErpDownloadRequestHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Shared.Result<Guid>> Handle(GenerateErpDownloadRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/generate-erp-download-request", request, cancellationToken);
            if (!response.IsSuccessStatusCode) return Shared.Result<Guid>.Error();
            
            // The body is read as a Result<Guid> and only its Payload is kept, rewrapped as a
            // success.
            var result = await response.Content.ReadFromJsonAsync<Shared.Result<Guid>>(cancellationToken);
            return Shared.Result<Guid>.Success(result.Payload);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GenerateErpDownloadRequest");
            return Shared.Result<Guid>.Error();
        }
    }
}
