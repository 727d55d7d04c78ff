/*
 * Fetches the current page of notifications from the server's notifications endpoint and returns
 * the deserialized Result unchanged, so the server's own success or error state reaches the
 * caller. An exception from the request or from JSON parsing is logged and replaced by an error
 * Result.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Shared.Notifications;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.Layout.Notifications;

public class GetNotificationsHandler : IRequestHandler<GetNotificationsRequest, Result<PagedResult<NotificationModel>>>
{
    private readonly ILogger<GetNotificationsRequest> _logger;
    private readonly IServiceScopeFactory _scopeFactory;

    public GetNotificationsHandler(ILogger<GetNotificationsRequest> logger, IServiceScopeFactory scopeFactory)
    {
        _logger = logger;
        _scopeFactory = scopeFactory;
    }
    public async Task<Result<PagedResult<NotificationModel>>> Handle(GetNotificationsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The scope, and the HttpClient resolved from it, lives only for this single call.
            using var scope = _scopeFactory.CreateScope();
            var httpClient = scope.ServiceProvider.GetRequiredService<HttpClient>();
            return await httpClient.GetFromJsonAsync<Result<PagedResult<NotificationModel>>>("api/notifications", cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error dispatching GetNotificationsRequest");
            return Result<PagedResult<NotificationModel>>.Error();
        }
    }
}
