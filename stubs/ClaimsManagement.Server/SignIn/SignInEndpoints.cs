// Stands in for the sign-in server: just enough OpenID Connect (code + PKCE) for the client's RemoteAuthenticatorView to sign a seeded user in.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using ClaimsManagement.Server.Store;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace ClaimsManagement.Server.SignIn;

/// <summary>
/// Endpoints: GET _configuration/{clientId} (client settings for AddApiAuthorization),
/// /.well-known/openid-configuration (+ /jwks), /connect/authorize (GET shows the "sign in as"
/// form, POST signs in and redirects back with code and state; prompt=none answers from the
/// sign-in cookie), /connect/token (code + PKCE → tokens), /connect/userinfo, /connect/endsession.
/// </summary>
public static class SignInEndpoints
{
    private const string SessionCookie = "ClaimsManagement.SignIn";
    private const string ConnectPath = "/connect";

    private static readonly ConcurrentDictionary<string, PendingCode> Codes = new();

    private sealed record PendingCode(
        Guid UserKey,
        string ClientId,
        string RedirectUri,
        string CodeChallenge,
        string CodeChallengeMethod,
        string? Nonce,
        string Scope,
        DateTimeOffset AuthTime,
        DateTimeOffset ExpiresAt);

    /// <summary>The authorize parameters the form carries from GET to POST.</summary>
    private static readonly string[] AuthorizeParameters =
        ["client_id", "redirect_uri", "response_type", "scope", "state", "code_challenge", "code_challenge_method", "nonce", "response_mode"];

    public static IEndpointRouteBuilder MapSignInEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("_configuration/{clientId}", (string clientId, HttpRequest request, IOptions<SignInSettings> options) =>
        {
            var settings = options.Value;
            if (clientId != settings.ClientId)
            {
                return Results.NotFound();
            }

            var origin = SignInSettings.Origin(request);
            return Results.Json(new Dictionary<string, string>
            {
                ["authority"] = origin,
                ["client_id"] = settings.ClientId,
                ["redirect_uri"] = origin + SignInSettings.LoginCallbackPath,
                ["post_logout_redirect_uri"] = origin + SignInSettings.LogoutCallbackPath,
                ["response_type"] = "code",
                ["scope"] = settings.Scope,
            });
        });

        app.MapGet("/.well-known/openid-configuration", (HttpRequest request, IOptions<SignInSettings> options) =>
        {
            var origin = SignInSettings.Origin(request);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = origin,
                ["authorization_endpoint"] = $"{origin}{ConnectPath}/authorize",
                ["token_endpoint"] = $"{origin}{ConnectPath}/token",
                ["userinfo_endpoint"] = $"{origin}{ConnectPath}/userinfo",
                ["end_session_endpoint"] = $"{origin}{ConnectPath}/endsession",
                ["jwks_uri"] = $"{origin}/.well-known/openid-configuration/jwks",
                ["scopes_supported"] = options.Value.Scope.Split(' '),
                ["claims_supported"] = new[] { "sub", "user_key", "email", "name" },
                ["response_types_supported"] = new[] { "code" },
                ["response_modes_supported"] = new[] { "query", "fragment" },
                ["grant_types_supported"] = new[] { "authorization_code" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { SecurityAlgorithms.RsaSha256 },
                ["code_challenge_methods_supported"] = new[] { "S256", "plain" },
                ["token_endpoint_auth_methods_supported"] = new[] { "none" },
            });
        });

        app.MapGet("/.well-known/openid-configuration/jwks", (SigningKeys keys) => Results.Json(keys.Jwks()));

        app.MapGet($"{ConnectPath}/authorize", (HttpContext http, InMemoryStore store, IOptions<SignInSettings> options) =>
        {
            var parameters = AuthorizeParameters.ToDictionary(p => p, p => http.Request.Query[p].ToString());
            if (CheckAuthorizeRequest(http.Request, parameters, options.Value) is { } problem)
            {
                return problem;
            }

            if (http.Request.Query["prompt"] == "none")
            {
                // Silent sign-in: answer from the sign-in cookie without showing the form.
                var sessionUser = Guid.TryParse(http.Request.Cookies[SessionCookie], out var key)
                    ? store.Read(data => data.FindUser(key))
                    : null;
                return sessionUser is null
                    ? RedirectBack(parameters, ("error", "login_required"))
                    : IssueCode(parameters, sessionUser.Key);
            }

            var users = store.Read(data => data.Users
                .OrderBy(u => u.Name)
                .Select(u => (u.Key, Label: $"{u.Name} <{u.Email}> – {string.Join(", ", u.Tenants.Select(m => $"{data.FindTenant(m.TenantKey)?.Name}: {m.UserType}"))}"))
                .ToList());
            return Results.Content(SignInForm(parameters, users), "text/html; charset=utf-8");
        });

        app.MapPost($"{ConnectPath}/authorize", async (HttpContext http, InMemoryStore store, IOptions<SignInSettings> options) =>
        {
            var form = await http.Request.ReadFormAsync();
            var parameters = AuthorizeParameters.ToDictionary(p => p, p => form[p].ToString());
            if (CheckAuthorizeRequest(http.Request, parameters, options.Value) is { } problem)
            {
                return problem;
            }

            // The POST signs in whichever seeded user the form names, with no password or other
            // credential, where an OpenID Connect provider would authenticate the user before
            // issuing a code; the only checks are that the value parses as a Guid and that
            // FindUser finds that user.
            if (!Guid.TryParse(form["user"], out var userKey) || store.Read(data => data.FindUser(userKey)) is null)
            {
                return Results.BadRequest("Unknown user.");
            }

            http.Response.Cookies.Append(SessionCookie, userKey.ToString(), new CookieOptions
            {
                HttpOnly = true,
                SameSite = SameSiteMode.Lax,
                Path = ConnectPath,
            });
            return IssueCode(parameters, userKey);
        });

        app.MapPost($"{ConnectPath}/token", async (HttpContext http, InMemoryStore store, TokenIssuer issuer, IOptions<SignInSettings> options) =>
        {
            var form = await http.Request.ReadFormAsync();
            if (form["grant_type"] != "authorization_code")
            {
                return TokenError("unsupported_grant_type");
            }

            if (!Codes.TryRemove(form["code"].ToString(), out var pending) || pending.ExpiresAt < DateTimeOffset.UtcNow)
            {
                return TokenError("invalid_grant");
            }

            if (form["client_id"] != pending.ClientId || form["redirect_uri"] != pending.RedirectUri)
            {
                return TokenError("invalid_grant");
            }

            if (!PkceMatches(form["code_verifier"].ToString(), pending.CodeChallenge, pending.CodeChallengeMethod))
            {
                return TokenError("invalid_grant");
            }

            var user = store.Read(data => data.FindUser(pending.UserKey));
            if (user is null)
            {
                return TokenError("invalid_grant");
            }

            var origin = SignInSettings.Origin(http.Request);
            http.Response.Headers.CacheControl = "no-store";
            return Results.Json(new Dictionary<string, object>
            {
                ["id_token"] = issuer.IdToken(origin, user, pending.Nonce, pending.AuthTime),
                ["access_token"] = issuer.AccessToken(origin, user, pending.Scope),
                ["token_type"] = "Bearer",
                ["expires_in"] = issuer.LifetimeSeconds,
                ["scope"] = pending.Scope,
            });
        });

        var userInfo = (HttpContext http, InMemoryStore store) =>
        {
            var key = Guid.Parse(http.User.FindFirst("user_key")!.Value);
            var user = store.Read(data => data.FindUser(key));
            return user is null ? Results.Unauthorized() : Results.Json(TokenIssuer.UserClaims(user));
        };
        app.MapGet($"{ConnectPath}/userinfo", userInfo).RequireAuthorization();
        app.MapPost($"{ConnectPath}/userinfo", userInfo).RequireAuthorization();

        app.MapGet($"{ConnectPath}/endsession", (HttpContext http) =>
        {
            http.Response.Cookies.Delete(SessionCookie, new CookieOptions { Path = ConnectPath });
            var origin = SignInSettings.Origin(http.Request);
            var target = http.Request.Query["post_logout_redirect_uri"].ToString();
            if (target != origin + SignInSettings.LogoutCallbackPath)
            {
                // Signed out from a link (the profile menu): the browser drops the app's stored sign-in too.
                http.Response.Headers["Clear-Site-Data"] = "\"storage\"";
                return Results.Redirect(origin + "/");
            }

            var state = http.Request.Query["state"].ToString();
            return Results.Redirect(string.IsNullOrEmpty(state) ? target : $"{target}?state={Uri.EscapeDataString(state)}");
        });

        return app;
    }

    /// <summary>Null when the request may go on; else the answer to give.</summary>
    private static IResult? CheckAuthorizeRequest(HttpRequest request, Dictionary<string, string> parameters, SignInSettings settings)
    {
        // Only the client's own login callback may receive codes; anything else is not redirected to.
        if (parameters["client_id"] != settings.ClientId
            || parameters["redirect_uri"] != SignInSettings.Origin(request) + SignInSettings.LoginCallbackPath)
        {
            return Results.BadRequest("Unknown client or redirect_uri.");
        }

        if (parameters["response_type"] != "code")
        {
            return RedirectBack(parameters, ("error", "unsupported_response_type"));
        }

        // Every authorize request must carry a PKCE code_challenge here, whereas OpenID Connect
        // Core leaves PKCE optional for the code flow; without one the client is sent back with
        // invalid_request.
        if (string.IsNullOrEmpty(parameters["code_challenge"]))
        {
            return RedirectBack(parameters, ("error", "invalid_request"), ("error_description", "code_challenge required"));
        }

        return null;
    }

    private static IResult IssueCode(Dictionary<string, string> parameters, Guid userKey)
    {
        var code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
        var now = DateTimeOffset.UtcNow;
        Codes[code] = new PendingCode(
            userKey,
            parameters["client_id"],
            parameters["redirect_uri"],
            parameters["code_challenge"],
            string.IsNullOrEmpty(parameters["code_challenge_method"]) ? "plain" : parameters["code_challenge_method"],
            string.IsNullOrEmpty(parameters["nonce"]) ? null : parameters["nonce"],
            string.IsNullOrEmpty(parameters["scope"]) ? "openid" : parameters["scope"],
            now,
            now.AddMinutes(5));
        return RedirectBack(parameters, ("code", code));
    }

    /// <summary>Back to the redirect_uri with the given values and the state, in the query or (response_mode=fragment) the fragment.</summary>
    private static IResult RedirectBack(Dictionary<string, string> parameters, params (string Name, string Value)[] values)
    {
        var pairs = values.ToList();
        if (!string.IsNullOrEmpty(parameters["state"]))
        {
            pairs.Add(("state", parameters["state"]));
        }

        var separator = parameters["response_mode"] == "fragment" ? "#" : "?";
        var query = string.Join("&", pairs.Select(p => $"{Uri.EscapeDataString(p.Name)}={Uri.EscapeDataString(p.Value)}"));
        return Results.Redirect(parameters["redirect_uri"] + separator + query);
    }

    private static bool PkceMatches(string verifier, string challenge, string method)
    {
        if (string.IsNullOrEmpty(verifier))
        {
            return false;
        }

        var expected = method == "S256"
            ? Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
            : verifier;
        return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(challenge));
    }

    private static IResult TokenError(string error)
        => Results.Json(new Dictionary<string, string> { ["error"] = error }, statusCode: StatusCodes.Status400BadRequest);

    private static string SignInForm(Dictionary<string, string> parameters, List<(Guid Key, string Label)> users)
    {
        var html = new StringBuilder();
        html.Append("<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\"><title>Sign in</title></head>");
        html.Append("<body style=\"font-family:sans-serif;max-width:40rem;margin:4rem auto\">");
        html.Append("<h1>Sign in</h1><p>Sign-in stand-in: choose a seeded user.</p>");
        html.Append($"<form method=\"post\" action=\"{ConnectPath}/authorize\">");
        foreach (var (name, value) in parameters)
        {
            html.Append($"<input type=\"hidden\" name=\"{name}\" value=\"{WebUtility.HtmlEncode(value)}\">");
        }

        html.Append("<label for=\"user\">Sign in as</label><br><select id=\"user\" name=\"user\" style=\"width:100%;margin:.5rem 0 1rem\">");
        foreach (var (key, label) in users)
        {
            html.Append($"<option value=\"{key}\">{WebUtility.HtmlEncode(label)}</option>");
        }

        html.Append("</select><br><button type=\"submit\">Sign in</button></form></body></html>");
        return html.ToString();
    }
}
