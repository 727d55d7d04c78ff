// Stands in for the sign-in server's client registration: the one OpenID Connect client (the Blazor app) and its API scope.
namespace ClaimsManagement.Server.SignIn;

/// <summary>Bound from appsettings section "SignIn".</summary>
public class SignInSettings
{
    public const string Section = "SignIn";

    /// <summary>The client's assembly name, which AddApiAuthorization asks for at _configuration/{clientId}.</summary>
    public string ClientId { get; set; } = "ClaimsManagement.Client";

    /// <summary>The API scope; also the access token's audience.</summary>
    public string ApiScope { get; set; } = "ClaimsManagement.ServerAPI";

    public int TokenLifetimeMinutes { get; set; } = 480;

    public string Scope => $"openid profile {ApiScope}";

    public static string LoginCallbackPath => "/authentication/login-callback";

    public static string LogoutCallbackPath => "/authentication/logout-callback";

    /// <summary>Scheme, host and base path of the request: the issuer and the client's origin.</summary>
    public static string Origin(HttpRequest request)
        => $"{request.Scheme}://{request.Host}{request.PathBase}";
}
