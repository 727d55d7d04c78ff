/*
 * A route page for /authentication/{action} passes the action segment, such as login or
 * login-callback, to RemoteAuthenticatorView, which runs the remote sign-in flow. AllowAnonymous
 * lets signed-out users reach it despite Authorize. While logging in or completing login, the
 * shared Loader is shown.
 */
using ClaimsManagement.Client.Features.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace ClaimsManagement.Client.Features.Auth;

[Authorize]
[AllowAnonymous]
[Route("/authentication/{action}")]
public class Authentication : ComponentBase
{
    [Parameter]
    public string Action { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RemoteAuthenticatorView>(0);
        builder.AddComponentParameter(1, "Action", Action);
        builder.AddAttribute(2, "LoggingIn", new RenderFragment(loggingInBuilder =>
        {
            loggingInBuilder.OpenComponent<Loader>(3);
            loggingInBuilder.CloseComponent();
        }));
        builder.AddAttribute(4, "CompletingLoggingIn", new RenderFragment(completingBuilder =>
        {
            completingBuilder.OpenComponent<Loader>(5);
            completingBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
