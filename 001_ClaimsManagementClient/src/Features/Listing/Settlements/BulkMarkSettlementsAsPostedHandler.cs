/*
 * Asks the server to mark a batch of settlements as posted and turns the reply into a VoidResult
 * with a message on failure. Success status means Success; 403 Forbidden returns the shared
 * bulk-actions permission message; every other status is logged without an exception and, like any
 * thrown exception, returns the mark-as-posted error message.
 */
using System.Net;
using System.Net.Http.Json;
using ClaimsManagement.Languages.Features.Listing.Settlements;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Listing.Settlements;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Listing.Settlements;

public class BulkMarkSettlementsAsPostedHandler(HttpClient httpClient, ILogger<BulkMarkSettlementsAsPostedHandler> logger)
    : IRequestHandler<BulkMarkSettlementsAsPostedRequest, VoidResult<string>> {

    public async Task<VoidResult<string>> Handle(BulkMarkSettlementsAsPostedRequest request,
        CancellationToken ct) {

        try {
            // Sent as a JSON PATCH; only the status code of the response is used.
            var response =
                await httpClient.PatchAsJsonAsync("api/bulk-mark-settlements-as-posted", request, ct);

            if (response.IsSuccessStatusCode)
                return VoidResult<string>.Success();

            // Forbidden is checked before logging, so a missing permission is reported to the user
            // but not logged.
            if (response.StatusCode == HttpStatusCode.Forbidden)
                return VoidResult<string>.Error(Languages.General.Shared.BulkActionsPermissionError);

            logger.LogError("Error dispatching BulkMarkSettlementsAsPostedRequest");
            return VoidResult<string>.Error(SettlementsListing.ErrorBulkMarkingSettlementsAsPosted);

        } catch (Exception e) {
            logger.LogError(e, "Error dispatching BulkMarkSettlementsAsPostedRequest");
            return VoidResult<string>.Error(SettlementsListing.ErrorBulkMarkingSettlementsAsPosted);
        }
    }
}
