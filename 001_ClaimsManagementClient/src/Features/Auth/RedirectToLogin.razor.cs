/*
 * When App finds an unauthenticated user, this component is rendered. On initialization it
 * navigates to the login path configured in the default-named remote authentication options.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Options;

namespace ClaimsManagement.Client.Features.Auth;

[Authorize]
public class RedirectToLogin : ComponentBase
{
    [Inject]
    private IOptionsSnapshot<RemoteAuthenticationOptions<ApiAuthorizationProviderOptions>> Options { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    protected override void OnInitialized()
    {
        Navigation.NavigateToLogin(Options.Get(Microsoft.Extensions.Options.Options.DefaultName).AuthenticationPaths.LogInPath);
    }
}
