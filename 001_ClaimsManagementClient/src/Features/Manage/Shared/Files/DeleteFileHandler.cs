/*
 * Forwards a file-deletion request to the server as a JSON POST and reports the outcome as a
 * Result with no payload. Success depends only on the HTTP status code, and the response body is
 * never read.
 */
using ClaimsManagement.Shared.Features.Manage.Shared.Files;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files;

using Shared = ClaimsManagement.Shared;

public class DeleteFileHandler : IRequestHandler<DeleteFileRequest, Shared.Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DeleteFileHandler> _logger;

    public DeleteFileHandler(HttpClient httpClient, ILogger<DeleteFileHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Shared.Result> Handle(DeleteFileRequest request, CancellationToken cancellationToken)
    {
        try {
            var response = await _httpClient.PostAsJsonAsync("api/delete-file", request, cancellationToken);
            return response.IsSuccessStatusCode ? Shared.Result.Success()
                                                : Shared.Result.Error();
        } catch(Exception ex) {
            // This catch also covers network failures and cancellation through the token, so both
            // end in a logged error Result instead of an exception.
            _logger.LogError(ex, "Error dispatching DeleteFileRequest");
            return Shared.Result.Error();
        }
    }
}
