/*
 * Keeps a SignalR connection to the notifications hub for the signed-in user and forwards matching
 * notifications to browser JavaScript. Start builds the connection once, with a token provider,
 * the incoming-message handler and a .NET object reference handed to JS. It then connects, and
 * after a successful connect it loads stored notifications through the mediator. A shared running
 * flag, set by Start and cleared by Stop, controls both the Closed-event reconnect loop and the
 * retry after a failed first start. JS calls back into DismissAllNotifications, which informs the
 * hub and sends a dismiss-all request.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Features.Shared.Notifications;
using ClaimsManagement.Shared.Infrastructure.Notifications;
using MediatR;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace ClaimsManagement.Client.Features.Layout.Notifications;

public class NotificationService : INotificationService, IDisposable
{
    private readonly IJSRuntime _js;
    private readonly IMediator _mediator;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Built on the first Start that finds a hub URL configured, and reused by every later call.
    /// </summary>
    private HubConnection? _hubConnection;
    /// <summary>
    /// Set by Start before connecting and cleared by Stop; both reconnect loops check it between
    /// attempts.
    /// </summary>
    private bool _running;
    private Guid _userId;
    /// <summary>
    /// Compared with each incoming notification's ClientId, so only notifications for this client
    /// application are shown.
    /// </summary>
    private readonly string _claimsAuthClientId;
    private DotNetObjectReference<NotificationService> _objRef;
    private readonly string? _signalRHubUrl;

    public NotificationService(IJSRuntime jSRuntime, IConfiguration config, IMediator mediator, IServiceProvider serviceProvider)
    {
        _js = jSRuntime;
        _mediator = mediator;
        _serviceProvider = serviceProvider;
        _claimsAuthClientId = config.GetValue<string>("Authentication:ClientId");
        _signalRHubUrl = config.GetValue<string>("SignalR:HubUrl");
    }

    private async Task StartNotifications()
    {
        // The user id is captured here once; the token provider requests a fresh token on every
        // connect, including reconnects.
        _userId = await GetUserId();

        // With no hub URL configured, no connection is built or registered.
        if (_signalRHubUrl is null)
        {
            return;
        }

        if (_hubConnection is null)
        {
            _hubConnection = new HubConnectionBuilder()
                .WithUrl(_signalRHubUrl, options =>
                {
                    options.AccessTokenProvider = async () => await GetAccessToken();
                })
                .Build();
            RegisterHandlers();
            // Gives JS a reference to this instance so the page can invoke the JSInvokable
            // DismissAllNotifications.
            await SetObjectForJs();
            // Retries after a random 0-4 second delay until connected or Stop cleared the running flag.
            _hubConnection.Closed += async (error) =>
            {
                while (_running && _hubConnection.State == HubConnectionState.Disconnected)
                {
                    await Task.Delay(new Random().Next(0, 5) * 1000);
                    try
                    {
                        await _hubConnection.StartAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error restarting SignalR connection: " + ex.Message);
                    }
                }
            };
        }
    }

    private async Task<string> GetAccessToken()
    {
        var tokenResult = await _mediator.Send(new UserAccessTokenRequest());

        // A failed token request yields an empty string, so the connection attempt still goes
        // ahead, just without a usable token.
        return tokenResult.IsError
            ? string.Empty
            : tokenResult.Payload;
    }


    // Resolve the user id from the security context...
    private async Task<Guid> GetUserId()
    {
        using var scope = _serviceProvider.CreateScope();
        var authStateProvider =
            scope.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();
        var authState = await authStateProvider.GetAuthenticationStateAsync();
        var userKey = authState.User.GetUserKey();
        return userKey;
    }

    private async Task SetObjectForJs()
    {
        _objRef = DotNetObjectReference.Create(this);

        await _js.InvokeAsync<string>(
            "SetNotificationsService", _objRef);
    }

    private void RegisterHandlers()
    {
        // The hub sends the target user key and the notification. Both checks must pass. For
        // example, a notification from another client with BroadcastToAll false is dropped even
        // when the user key matches.
        _hubConnection?.On<string, Notification>("NotifyDealTrackOfAddition", (userKey, notification) =>
        {
            var isClientApplication = _claimsAuthClientId == notification.ClientId || notification.BroadcastToAll;
            var isUsersNotification = userKey == _userId.ToString();

            // Match notification to current user...
            if (isUsersNotification && isClientApplication)
            {
                AddNotification(userKey, notification);
            }
        });
    }

    public async Task Start()
    {
        // We need to start the notifications fro the user after we are logged in...
        await StartNotifications();

        // If already connected, for example on a second Start, connecting and the history load are
        // skipped and only the clear-all handlers are attached again.
        if (_hubConnection!.State != HubConnectionState.Connected)
        {
            _running = true;
            try
            {
                await _hubConnection.StartAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error starting SignalR connection: " + ex.Message);
                // A failed start raises no Closed event, so it is tried again here after the same
                // random delay until it connects or Stop cleared the running flag; history and the
                // clear-all handlers follow once it has connected.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                if (_running)
                {
                    await Start();
                }
                return;
            }
            await LoadNotifications();
        }

        await _js.InvokeVoidAsync("attachClearAllNotificationsHandlers");
    }

    public async Task Stop()
    {
        _running = false;
        // The flag is cleared before stopping so the Closed handler does not reconnect after this
        // deliberate stop.
        await _hubConnection!.StopAsync();
    }

    public async void AddNotification(string userKey, Notification notification)
    {
        // The userKey argument is not used; only the notification object goes to the page.
        await _js.InvokeVoidAsync("addNotification", notification);
    }

    private async Task LoadNotifications()
    {
        var result = await _mediator.Send(new GetNotificationsRequest());

        if (!result.IsSuccess)
        {
            // A failed fetch sends nothing to JS, so the history handlers are not attached.
            return;
        }

        var page = result.Payload;

        // Items are sorted oldest first by Created before JS receives them.
        await _js.InvokeVoidAsync("attachLoadNotificationsHandlers", page.Items.OrderBy(i => i.Created));
    }

    [JSInvokable]
    public async Task DismissAllNotifications()
    {
        // The hub is told only when a connection exists, but the dismiss request to the server is
        // sent either way.
        if (_hubConnection is not null)
        {
            await _hubConnection.SendAsync("NotifyDealTrackOfRemoval");
        }

        // No specific keys and true as the second argument; the result of the request is not
        // checked.
        var model = new DismissNotificationsModel(Array.Empty<Guid>(), true);
        await _mediator.Send(new DismissNotificationsRequest(model));
    }

    public void Dispose()
    {
        // Releasing the object reference stops JS from calling back into this instance.
        _objRef?.Dispose();
        _hubConnection?.DisposeAsync();
    }
}
