/*
 * Client-side MediatR handlers that forward settlement requests to the server over HTTP and turn
 * each outcome into a Result. Each handler builds its target either from the request type's static
 * GetRoute with the settlement id or from a fixed api path with the whole request posted as JSON.
 * Any exception, cancellation included, is logged and becomes an Error result, so callers get
 * failures as values rather than throws. The handlers share no state beyond the injected
 * HttpClient.
 */
using ClaimsManagement.Shared;
using System.Net.Http.Json;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement;
using ClaimsManagement.Shared.Features.Manage.Shared;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement;

public class GetSettlementHandler
    (HttpClient httpClient,
        ILogger<GetSettlementHandler> logger) : IRequestHandler<
    GetSettlementRequest, Result<MappedClaimOrSettlement>>
{
    public async Task<Result<MappedClaimOrSettlement>> Handle(
        GetSettlementRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The id is turned into a string and handed to the request type's own route builder,
            // so the route shape lives with the request rather than here.
            var RouteWithParam =
                GetSettlementRequest.GetRoute(request.SettlementId.ToString());

            // GetFromJsonAsync throws on a non-success status, so such replies reach the catch
            // block and are logged, whereas the other handlers check the status themselves.
            var result = await httpClient.GetFromJsonAsync<Result<MappedClaimOrSettlement>>(RouteWithParam, cancellationToken);

            return result!;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error dispatching GetSettlementRequest");
            return Result<MappedClaimOrSettlement>.Error();
        }
    }
}

public class CheckDuplicateSettlementNameOnUpdateHandler
    (HttpClient httpClient,
        ILogger<CheckDuplicateSettlementNameOnUpdateHandler> logger) : IRequestHandler<
    CheckDuplicateSettlementNamesOnUpdateRequest, Result<bool>>
{
    public async Task<Result<bool>> Handle(
        CheckDuplicateSettlementNamesOnUpdateRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            // The whole request object is the JSON body sent to a fixed path, so nothing is put in
            // the route.
            var response =
                await httpClient.PostAsJsonAsync("api/check-duplicate-settlement-names-on-update",
                    request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<bool>>();
                // The server's Result is returned as is, so a status inside it is kept.
                return result;
            }

            // A non-success status becomes Error without being logged; only exceptions are logged.
            return Result<bool>.Error();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error dispatching CheckDuplicateSettlementNamesOnUpdateRequest");
            return Result<bool>.Error();
        }
    }
}

public class DeleteSettlementHandler
    (HttpClient httpClient,
        ILogger<DeleteSettlementHandler> logger) : IRequestHandler<DeleteSettlementRequest,
    Result>
{
    public async Task<Result> Handle(DeleteSettlementRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            var RouteWithParam =
                DeleteSettlementRequest.GetRoute(request.SettlementId.ToString());

            var response = await httpClient.DeleteAsync(RouteWithParam, cancellationToken);

            // Only the status code decides the outcome; the response body is never read.
            return response.IsSuccessStatusCode ? Result.Success() : Result.Error();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error dispatching DeleteSettlementRequest");
            return Result.Error();
        }
    }
}

public class GetValidAgreementsToAddToSettlementHandler
    (ILogger<GetValidAgreementsToAddToSettlementHandler> logger, HttpClient httpClient) : IRequestHandler<
    GetValidAgreementsToAddToSettlementRequest,
    Result<Agreement[]>>
{
    public async Task<Result<Agreement[]>> Handle(
        GetValidAgreementsToAddToSettlementRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/get-agreements-to-add-to-settlement",
                request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Result<Agreement[]>>(cancellationToken);
                // Only the payload is taken from the server's Result and rewrapped as Success, so
                // any status the server set inside its Result is replaced, in contrast to the
                // duplicate-name check.
                return Result<Agreement[]>.Success(result!.Payload);
            }

            return Result<Agreement[]>.Error();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error dispatching GetValidAgreementsToAddToSettlementRequest");
            return Result<Agreement[]>.Error();
        }
    }
}
