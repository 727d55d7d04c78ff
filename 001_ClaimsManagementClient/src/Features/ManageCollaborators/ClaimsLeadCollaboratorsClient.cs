/*
 * Client-side MediatR handlers that turn collaborator requests into HTTP calls against routes
 * built from the request's trading partner id. The two readers GET a Result and deserialize it
 * straight from JSON. The saver PATCHes the whole request as JSON and maps the status code to a
 * Result carrying a localized message. No handler lets an exception escape: each catch logs the
 * exception and returns an error Result, so callers only inspect the returned Result.
 */
using System.Net.Http.Json;

using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.ManageCollaborators;

using MediatR;

namespace ClaimsManagement.Client.Features.ManageCollaborators;

public class GetCollaboratorsHandler : IRequestHandler<GetCollaboratorsRequest, Result<GetCollaboratorsRequest.Collaborator[]>>
{
    private readonly HttpClient                                _httpClient;
    private readonly ILogger<GetCollaboratorsHandler>          _logger;

    public GetCollaboratorsHandler(HttpClient httpClient, ILogger<GetCollaboratorsHandler> logger)
    {
        _httpClient = httpClient;
        _logger     = logger;
    }

    public async Task<Result<GetCollaboratorsRequest.Collaborator[]>> Handle(GetCollaboratorsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // GetFromJsonAsync throws HttpRequestException on a non-success status and
            // OperationCanceledException on cancellation, so both land in the catch below and
            // become Result.Error().
            return await _httpClient.GetFromJsonAsync<Result<GetCollaboratorsRequest.Collaborator[]>>(GetCollaboratorsRequest.GetRoute(request.TradingPartnerId.ToString()), cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Error dispatching {nameof(GetCollaboratorsHandler)}");

            return Result<GetCollaboratorsRequest.Collaborator[]>.Error();
        }
    }
}


public class GetLeadCollaboratorsHandler : IRequestHandler<GetLeadCollaboratorsRequest, Result<Guid[]>>
{
    private readonly HttpClient                                _httpClient;
    private readonly ILogger<GetLeadCollaboratorsHandler>      _logger;

    public GetLeadCollaboratorsHandler(HttpClient httpClient, ILogger<GetLeadCollaboratorsHandler> logger)
    {
        _httpClient = httpClient;
        _logger     = logger;
    }

    public async Task<Result<Guid[]>> Handle(GetLeadCollaboratorsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The server response is already a Result of lead ids, so it is passed through
            // unchanged; status errors, JSON errors and cancellation all end in the catch.
            return await _httpClient.GetFromJsonAsync<Result<Guid[]>>(GetLeadCollaboratorsRequest.GetRoute(request.TradingPartnerId.ToString()), cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Error dispatching {nameof(GetLeadCollaboratorsHandler)}");

            return Result<Guid[]>.Error();
        }
    }
}


public class SaveLeadCollaboratorsHandler : IRequestHandler<SaveLeadCollaboratorsRequest, Result<bool, string>>
{
    private HttpClient                                 _httpClient;
    private readonly ILogger<GetCollaboratorsHandler> _logger;

    public SaveLeadCollaboratorsHandler(HttpClient httpClient, ILogger<GetCollaboratorsHandler> logger)
    {
        _httpClient = httpClient;
        _logger     = logger;
    }

    public async Task<Result<bool, string>> Handle(SaveLeadCollaboratorsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // PatchAsJsonAsync does not throw on error statuses, unlike the GET calls above, so
            // the status is checked by hand below; the full request object is sent as the JSON
            // body.
            var response = await _httpClient.PatchAsJsonAsync(SaveLeadCollaboratorsRequest.GetRoute(request.TradingPartnerId.ToString()), request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                return Result<bool, string>.Success(true);
            }

            // A 400 is reported with the empty-users message so the user sees why the save was
            // rejected; any other failure status falls through to the generic save-failed message.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                return Result<bool, string>.Error(Languages.Features.ManageCollaborators.ManageCollaborators.UsersIsEmpty);
            }

            _logger.LogError($"Error dispatching {nameof(GetCollaboratorsHandler)}");
            return Result<bool, string>.Error(Languages.Features.ManageCollaborators.ManageCollaborators.UnableToSaveCollaboratorsMessage);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Error dispatching {nameof(GetCollaboratorsHandler)}");

            return Result<bool, string>.Error(Languages.Features.ManageCollaborators.ManageCollaborators.UnableToSaveCollaboratorsMessage);
        }
    }
}
