/*
 * Posts a save-comment request as JSON to a fixed relative route and returns the saved comment
 * from the response body. The server's reply is itself read as a Result wrapping the comment. Only
 * its Payload is kept and re-wrapped as Success once the HTTP status is successful. Non-success
 * statuses and exceptions both become an error Result, and only exceptions are logged.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Comments;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Manage.Shared.Comments;

public class SaveCommentHandler : IRequestHandler<SaveCommentRequest, Result<SaveCommentRequest.Comment>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SaveCommentHandler> _logger;

    public SaveCommentHandler(HttpClient httpClient,
        ILogger<SaveCommentHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<SaveCommentRequest.Comment>> Handle(SaveCommentRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = "api/save-comment";
            var response = await _httpClient.PostAsJsonAsync(route, request, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                return Result<SaveCommentRequest.Comment>.Error();
            }

            var result = await response.Content.ReadFromJsonAsync<Result<SaveCommentRequest.Comment>>();
            // If the body deserializes to null, reading Payload throws, and the catch below turns
            // that into a logged error Result.
            return Result<SaveCommentRequest.Comment>.Success(result.Payload);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching SaveCommentRequest");
            return Result<SaveCommentRequest.Comment>.Error();
        }
    }
}
