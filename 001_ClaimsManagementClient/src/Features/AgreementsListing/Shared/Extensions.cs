/*
 * Drives bulk categorizing through the mediator. QueueBulkCategorizingAsync asks the server to
 * create a categorize bulk action for the selected agreements' ids. It then hands the returned
 * request id to CheckIfBulkCategorizingIsCompleteAsync, which polls the action's status about once
 * a second for up to 60 seconds. Each outcome is shown as a toast, and the bool result is true
 * only when the server reports the action completed.
 */
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using MediatR;
using System.Diagnostics;

namespace ClaimsManagement.Client.Features.AgreementsListing.Shared;

public static class Extensions
{
    public static async Task<bool> QueueBulkCategorizingAsync(this IMediator mediator, string category, List<Agreement> selectedAgreements, EnableToastService toastService)
    {
        // queue bulk action request
        List<string> agreementIds = selectedAgreements.Select(o => o.Id).ToList();
        var bulkActionResult = await mediator.Send(new GenerateCategorizeBulkActionRequest(category, agreementIds));

        if (bulkActionResult.IsError)
        {
            toastService.RaiseError(Languages.Features.AgreementsListing.AgreementsListing.UnableToCategorizeAgreements);
            return false;
        }

        // This toast only confirms queuing, so a user may see it followed by an error toast from
        // polling.
        toastService.RaiseSuccess(string.Format(Languages.Features.AgreementsListing.AgreementsListing.CategorizingSuccessfullyQueued, selectedAgreements.Count));

        // poll for bulk action result
        return await CheckIfBulkCategorizingIsCompleteAsync(mediator, bulkActionResult.Payload, selectedAgreements, toastService);
    }

    public static async Task<bool> CheckIfBulkCategorizingIsCompleteAsync(this IMediator mediator, Guid bulkActionRequestId, List<Agreement> selectedAgreements, EnableToastService toastService)
    {
        // poll for results
        var timer = new Stopwatch();
        timer.Start();

        // Elapsed time is checked before each request, so slow status calls count against the 60
        // seconds; fast calls allow roughly 60 checks.
        while (timer.Elapsed.TotalSeconds < 60)
        {
            var result = await mediator.Send(new CheckBulkActionStatusRequest(bulkActionRequestId));

            // An error Result from the status call does not end polling; it is retried after the
            // delay.
            if(result.IsSuccess)
            {
                // Errored is checked before completed, so if both are set the action is reported
                // as failed.
                if (result.Payload.BulkActionHasErrored)
                {
                    toastService.RaiseError(Languages.Features.AgreementsListing.AgreementsListing.UnableToCategorizeAgreements);
                    return false;
                }

                if(result.Payload.BulkActionCompleted)
                {
                    toastService.RaiseSuccess(string.Format(Languages.Features.AgreementsListing.AgreementsListing.CategorizeAgreementsSuccessMessage, selectedAgreements.Count));
                    return true;
                }
            }

            await Task.Delay(TimeSpan.FromSeconds(1));
        }

        timer.Stop();

        // when we have timed out
        toastService.RaiseError(Languages.Features.AgreementsListing.AgreementsListing.UnableToCategorizeAgreements);
        return false;
    }
}
