/*
 * Handles a comment-deletion request by sending an HTTP DELETE to a route built from the claim and
 * comment ids, and turns the outcome into a Result. A non-success status or a thrown exception
 * yields an error Result. Only exceptions are logged, and the response body is never read.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Comments;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.Shared.Comments;

public class DeleteCommentHandler : IRequestHandler<DeleteCommentRequest, Result>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DeleteCommentHandler> _logger;

    public DeleteCommentHandler(HttpClient httpClient,
        ILogger<DeleteCommentHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteCommentRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = DeleteCommentRequest.GetRoute(request.ClaimId.ToString(), request.CommentId.ToString());
            var response = await _httpClient.DeleteAsync(route, cancellationToken);

            // A non-success status returns an error without logging, unlike the catch path below.
            if(!response.IsSuccessStatusCode)
            {
                return Result.Error();
            }

            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error dispatching DeleteCommentRequest");
            return Result.Error();
        }
    }
}
