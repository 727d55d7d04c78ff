/*
 * Sends the bulk delete request to the server as a JSON PATCH and turns the HTTP outcome into a
 * VoidResult that carries a localized message on failure. A success status gives Success. A 403
 * gives the shared bulk-action permission message. Any other status, or any exception thrown while
 * sending, is logged and mapped to the delete-specific error.
 */
using System.Net;
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Listing.Claims;
using MediatR;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Languages.Features.Listing.Claims;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Listing.Claims;

public class BulkDeleteClaimsHandler(
  HttpClient httpClient,
  ILogger<BulkDeleteClaimsHandler> logger) : IRequestHandler<BulkDeleteClaimsRequest, VoidResult<string>>
{
  public async Task<VoidResult<string>> Handle(BulkDeleteClaimsRequest request, CancellationToken ct)
  {
    try
    {
      var response = await httpClient.PatchAsJsonAsync("api/bulk-delete-claims", request, ct);
      if (response.IsSuccessStatusCode)
      {
        return VoidResult<string>.Success();
      }

      // A 403 returns before the logging below, so permission refusals stay out of the error log
      // and show their own message.
      if (response.StatusCode == HttpStatusCode.Forbidden)
      {
        return VoidResult<string>.Error(Languages.General.Shared.BulkActionsPermissionError);
      }

      logger.LogError("Error dispatching BulkDeleteClaimsRequest");
      return VoidResult<string>.Error(ClaimsListing.ErrorBulkDeletingClaims);
    }
    catch (Exception e)
    {
      logger.LogError(e, "Error dispatching BulkDeleteClaimsRequest");
      return VoidResult<string>.Error(ClaimsListing.ErrorBulkDeletingClaims);
    }
  }
}
