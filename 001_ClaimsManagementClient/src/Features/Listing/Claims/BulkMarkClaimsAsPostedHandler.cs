/*
 * Marks the selected claims as posted by sending the request to the server as a JSON PATCH, then
 * maps the response onto a VoidResult with a localized error string.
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

public class BulkMarkClaimsAsPostedHandler(
  HttpClient httpClient,
  ILogger<BulkMarkClaimsAsPostedHandler> logger) : IRequestHandler<BulkMarkClaimsAsPostedRequest, VoidResult<string>>
{
  public async Task<VoidResult<string>> Handle(BulkMarkClaimsAsPostedRequest request, CancellationToken ct)
  {
    try
    {
      // The request object itself becomes the JSON body. Cancelling the token aborts the call, and
      // the catch block below handles it.
      var response = await httpClient.PatchAsJsonAsync("api/bulk-mark-claims-as-posted", request, ct);
      if (response.IsSuccessStatusCode)
      {
        return VoidResult<string>.Success();
      }

      // Forbidden is told apart from other failure statuses and is not logged.
      if (response.StatusCode == HttpStatusCode.Forbidden)
      {
        return VoidResult<string>.Error(Languages.General.Shared.BulkActionsPermissionError);
      }

      logger.LogError("Error dispatching BulkMarkClaimsAsPostedRequest");
      return VoidResult<string>.Error(ClaimsListing.ErrorBulkMarkingClaimsAsPosted);
    }
    catch (Exception e)
    {
      // Network failures, serialization failures and cancellation all end here and return the same
      // posted-marking error, so callers receive a result instead of an exception.
      logger.LogError(e, "Error dispatching BulkMarkClaimsAsPostedRequest");
      return VoidResult<string>.Error(ClaimsListing.ErrorBulkMarkingClaimsAsPosted);
    }
  }
}
