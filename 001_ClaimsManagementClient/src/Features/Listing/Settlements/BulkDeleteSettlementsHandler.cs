/*
 * Sends a bulk delete of settlements to the server and maps the reply to a VoidResult that carries
 * a user-facing message on failure. A success status gives Success; 403 Forbidden gives the shared
 * bulk-actions permission message; any other status is logged and, like a thrown exception, gives
 * the bulk-delete error message.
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

public class BulkDeleteSettlementsHandler(HttpClient httpClient, ILogger<BulkDeleteSettlementsRequest> logger)
    : IRequestHandler<BulkDeleteSettlementsRequest, VoidResult<string>> {

    public async Task<VoidResult<string>> Handle(BulkDeleteSettlementsRequest request,
        CancellationToken ct) {

        try {
            // The request goes as a JSON PATCH body, and the response body is never read.
            var response =
                await httpClient.PatchAsJsonAsync("api/bulk-delete-settlements", request, ct);

            if (response.IsSuccessStatusCode)
                return VoidResult<string>.Success();

            // A 403 returns before the logging below, so permission refusals are not logged as
            // errors.
            if (response.StatusCode == HttpStatusCode.Forbidden)
                return VoidResult<string>.Error(Languages.General.Shared.BulkActionsPermissionError);

            logger.LogError("Error dispatching BulkDeleteSettlementsRequest");

            return VoidResult<string>.Error(SettlementsListing.ErrorBulkDeletingSettlements);

        } catch (Exception e) {
            logger.LogError(e, "Error dispatching BulkDeleteSettlementsRequest");
            return VoidResult<string>.Error(SettlementsListing.ErrorBulkDeletingSettlements);
        }
    }
}
