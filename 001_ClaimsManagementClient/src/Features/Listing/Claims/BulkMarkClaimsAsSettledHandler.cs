/*
 * Marks the selected claims as settled by sending the request to the server as a JSON PATCH, then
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

public class BulkMarkClaimsAsSettledHandler(
  HttpClient httpClient,
  ILogger<BulkMarkClaimsAsSettledHandler> logger) : IRequestHandler<BulkMarkClaimsAsSettledRequest, VoidResult<string>>
{
  public async Task<VoidResult<string>> Handle(BulkMarkClaimsAsSettledRequest request, CancellationToken ct)
  {
    try
    {
      // Any 2xx status counts as success, and the response body is never read.
      var response = await httpClient.PatchAsJsonAsync("api/bulk-mark-claims-as-settled", request, ct);
      if (response.IsSuccessStatusCode)
      {
        return VoidResult<string>.Success();
      }

      // A 403 uses the shared permission message, the same one the other bulk handlers return,
      // rather than the settled-specific error.
      if (response.StatusCode == HttpStatusCode.Forbidden)
      {
        return VoidResult<string>.Error(Languages.General.Shared.BulkActionsPermissionError);
      }

      logger.LogError("Error dispatching BulkMarkClaimsAsSettledRequest");
      return VoidResult<string>.Error(ClaimsListing.ErrorBulkMarkingClaimsAsSettled);
    }
    catch (Exception e)
    {
      // Exceptions, including cancellation through ct, are logged with their details and reported
      // as the settled-marking error, so Handle does not throw them.
      logger.LogError(e, "Error dispatching BulkMarkClaimsAsSettledRequest");
      return VoidResult<string>.Error(ClaimsListing.ErrorBulkMarkingClaimsAsSettled);
    }
  }
}
