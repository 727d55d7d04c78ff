/*
 * Sends a request that changes an attachment's hidden status to the server's hide-file route as
 * JSON. The reply is mapped to a Result with no payload.
 */
using ClaimsManagement.Shared.Features.Manage.Shared.Files;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files;

using Shared = ClaimsManagement.Shared;

public class UpdateAttachmentHiddenStatusHandler : IRequestHandler<UpdateAttachmentHiddenStatusRequest, Shared.Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<UpdateAttachmentHiddenStatusHandler> _logger;

    public UpdateAttachmentHiddenStatusHandler(HttpClient httpClient, ILogger<UpdateAttachmentHiddenStatusHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Shared.Result> Handle(UpdateAttachmentHiddenStatusRequest request, CancellationToken cancellationToken)
    {
        try {
            var response = await _httpClient.PostAsJsonAsync("api/hide-file", request, cancellationToken);
            // Only the status code decides the outcome; the response body is not read.
            return response.IsSuccessStatusCode ? Shared.Result.Success()
                                                : Shared.Result.Error();
        } catch(Exception ex) {
            // Exceptions, including cancellation through the token, are logged and returned as an
            // error Result instead of being rethrown.
            _logger.LogError(ex, "Error dispatching HideFileRequest");
            return Shared.Result.Error();
        }
    }
}
