/*
 * Deletes a claim for a MediatR request by sending an HTTP DELETE to the route built from the
 * claim id. Only the status code matters: a success status gives Result.Success. A failure status
 * or any exception gives Result.Error, and an exception is also logged.
 */
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;

public class DeleteClaimHandler(HttpClient httpClient, ILogger<DeleteClaimHandler> logger) : IRequestHandler<DeleteClaimRequest, Result>
{
    public async Task<Result> Handle(DeleteClaimRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var route = DeleteClaimRequest.GetRoute(request.ClaimId.ToString());

            var response = await httpClient.DeleteAsync(route, cancellationToken);

            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Error dispatching {nameof(DeleteClaimRequest)}");
            return Result.Error();
        }
    }
}
