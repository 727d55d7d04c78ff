/*
 * Asks the server to mark a batch of settlements as settled and turns the reply into a VoidResult
 * with a message on failure. A success status gives Success; 403 Forbidden gives the shared
 * bulk-actions permission message; any other status is logged and, as with a thrown exception,
 * gives the mark-as-settled error message.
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

public class BulkMarkSettlementsAsSettledHandler(HttpClient httpClient, ILogger<BulkMarkSettlementsAsSettledHandler> logger)
    : IRequestHandler<BulkMarkSettlementsAsSettledRequest, VoidResult<string>> {

    public async Task<VoidResult<string>> Handle(BulkMarkSettlementsAsSettledRequest request,
        CancellationToken ct) {

        try {
            // Sent as a JSON PATCH; the response body is ignored and only its status decides the
            // result.
            var response =
                await httpClient.PatchAsJsonAsync("api/bulk-mark-settlements-as-settled", request, ct);

            if (response.IsSuccessStatusCode)
                return VoidResult<string>.Success();

            // This check comes before the log call, so a refused permission leaves no error entry.
            if (response.StatusCode == HttpStatusCode.Forbidden)
                return VoidResult<string>.Error(Languages.General.Shared.BulkActionsPermissionError);

            logger.LogError("Error dispatching BulkMarkSettlementsAsSettledRequest");
            return VoidResult<string>.Error(SettlementsListing.ErrorBulkMarkingSettlementsAsSettled);

        } catch (Exception e) {
            logger.LogError(e, "Error dispatching BulkMarkSettlementsAsSettledRequest");
            return VoidResult<string>.Error(SettlementsListing.ErrorBulkMarkingSettlementsAsSettled);
        }
    }
}
