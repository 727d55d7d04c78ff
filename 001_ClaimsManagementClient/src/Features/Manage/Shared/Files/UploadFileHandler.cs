/*
 * Uploads a browser-selected file for a claim as multipart form data to a route built from the
 * claim id, and returns a Result with no payload. Success follows the HTTP status code. Any
 * exception, including one raised for an oversized file, is logged and returned as an error.
 */
using ClaimsManagement.Shared.Features.Manage.Shared.Files;
using MediatR;
using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.Shared.Files;

using Shared = ClaimsManagement.Shared;

public class UploadFileHandler : IRequestHandler<UploadFileRequest, Shared.Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<UploadFileHandler> _logger;
    /// <summary>
    /// 1024 * 1000 * 100 = 102,400,000 bytes, the largest stream OpenReadStream will allow before
    /// it throws.
    /// </summary>
    private const long MaxFileSize = 1024 * 1000 * 100;

    public UploadFileHandler(HttpClient httpClient, ILogger<UploadFileHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Shared.Result> Handle(UploadFileRequest request, CancellationToken cancellationToken)
    {
        try {
            var fileStream = request.File.OpenReadStream(MaxFileSize);
            using var content = new MultipartFormDataContent();
            // The form part is named "file" and carries the browser-side file name.
            content.Add(new StreamContent(fileStream), "file", request.File.Name);
            var route = UploadFileRequest.GetRoute(request.ClaimId.ToString());
            var response = await _httpClient.PostAsync(route, content, cancellationToken);
            return response.IsSuccessStatusCode ? Shared.Result.Success()
                                                : Shared.Result.Error();
        } catch(Exception ex) {
            _logger.LogError(ex, "Error dispatching UploadFileRequest");
            return Shared.Result.Error();
        }
    }
}
