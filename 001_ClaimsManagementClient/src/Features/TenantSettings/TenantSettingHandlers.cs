/*
 * Client-side MediatR handlers that pass tenant-settings requests to the server API over HTTP and
 * turn the outcome into a Result. Reading settings and checking whether a category is used on an
 * agreement each send a GET and deserialize a Result from the JSON body. Saving sends a PUT of the
 * request itself and judges success by status code alone. Each handler catches any exception, logs
 * it with the request type name, and returns an Error result, so callers get IsSuccess false
 * instead of an exception.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.TenantSettings;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.TenantSettings;

public class GetSettingsHandler : IRequestHandler<GetSettingsRequest, Result<ClaimsManagement.Shared.Features.TenantSettings.TenantSettings>>
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GetSettingsHandler> _logger;

    public GetSettingsHandler(HttpClient httpClient,
        ILogger<GetSettingsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<ClaimsManagement.Shared.Features.TenantSettings.TenantSettings>> Handle(GetSettingsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status code, so server failures land in the
            // catch below. A JSON null body leaves results null, and the dereference at the
            // IsSuccess check then throws into the same catch.
            var results = await _httpClient.GetFromJsonAsync<Result<ClaimsManagement.Shared.Features.TenantSettings.TenantSettings>>("api/tenant-settings", cancellationToken);

            if (!results!.IsSuccess)
            {
                // A failed server result is replaced by a new Error result rather than returned as
                // received.
                return Result<ClaimsManagement.Shared.Features.TenantSettings.TenantSettings>.Error();
            }

            return results!;
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, $"Error dispatching {nameof(GetSettingsRequest)}");
            return Result<ClaimsManagement.Shared.Features.TenantSettings.TenantSettings>.Error();
        }
    }
}

public class SaveSettingsHandler : IRequestHandler<SaveSettingsRequest, Result>
{
    private readonly HttpClient _httpClient;

    private readonly ILogger<SaveSettingsHandler> _logger;

    public SaveSettingsHandler(HttpClient httpClient,
        ILogger<SaveSettingsHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result> Handle(SaveSettingsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The whole request object is serialized as the JSON body, and the response body is
            // never read.
            var response = await _httpClient.PutAsJsonAsync("api/tenant-settings", request, cancellationToken);

            // Only the HTTP status decides the outcome: a 2xx status gives Success and anything
            // else gives Error.
            return response.IsSuccessStatusCode
                ? Result.Success()
                : Result.Error();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error dispatching {nameof(SaveSettingsRequest)}");
            return Result.Error();
        }
    }
}

public class CheckIfCategoryIsInUseOnAnAgreementHandler : IRequestHandler<CheckIfCategoryIsInUseOnAnAgreementRequest, Result<CheckIfCategoryIsInUseOnAnAgreementRequest.CategoryInUseResult>>
{
    private readonly HttpClient _httpClient;

    private readonly ILogger<CheckIfCategoryIsInUseOnAnAgreementHandler> _logger;

    public CheckIfCategoryIsInUseOnAnAgreementHandler(HttpClient httpClient,
        ILogger<CheckIfCategoryIsInUseOnAnAgreementHandler> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<Result<CheckIfCategoryIsInUseOnAnAgreementRequest.CategoryInUseResult>> Handle(CheckIfCategoryIsInUseOnAnAgreementRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The route comes from GetRoute on the shared request type and is built from the
            // category name.
            var results = await _httpClient.GetFromJsonAsync<Result<CheckIfCategoryIsInUseOnAnAgreementRequest.CategoryInUseResult>>(CheckIfCategoryIsInUseOnAnAgreementRequest.GetRoute(request.CategoryName), cancellationToken);

            if (results!.IsSuccess)
            {
                // The payload is rewrapped in a new Success result. A non-success server result
                // becomes a bare Error.
                return Result<CheckIfCategoryIsInUseOnAnAgreementRequest.CategoryInUseResult>.Success(results.Payload!);
            }

            return Result<CheckIfCategoryIsInUseOnAnAgreementRequest.CategoryInUseResult>.Error();
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, $"Error dispatching {nameof(CheckIfCategoryIsInUseOnAnAgreementRequest)}");
            return Result<CheckIfCategoryIsInUseOnAnAgreementRequest.CategoryInUseResult>.Error();
        }
    }
}
