// Stands in for the sign-in server's token service: RS256 id and access tokens carrying sub, user_key, email and name.
using ClaimsManagement.Server.Store;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace ClaimsManagement.Server.SignIn;

public sealed class TokenIssuer(SigningKeys keys, IOptions<SignInSettings> settings)
{
    private readonly JsonWebTokenHandler _handler = new() { SetDefaultTimesOnTokenCreation = false };

    public int LifetimeSeconds => settings.Value.TokenLifetimeMinutes * 60;

    /// <summary>The id token for the client: aud = client id, with the nonce the authorize request sent.</summary>
    public string IdToken(string issuer, UserEntity user, string? nonce, DateTimeOffset authTime)
    {
        var claims = UserClaims(user);
        claims["auth_time"] = authTime.ToUnixTimeSeconds();
        if (!string.IsNullOrEmpty(nonce))
        {
            claims["nonce"] = nonce;
        }

        return Create(issuer, settings.Value.ClientId, claims);
    }

    /// <summary>The bearer token for api/... and the hub: aud = the API scope.</summary>
    public string AccessToken(string issuer, UserEntity user, string scope)
    {
        var claims = UserClaims(user);
        claims["client_id"] = settings.Value.ClientId;
        claims["scope"] = scope;
        return Create(issuer, settings.Value.ApiScope, claims);
    }

    /// <summary>The claims the client reads from a signed-in user (also the userinfo answer).</summary>
    public static Dictionary<string, object> UserClaims(UserEntity user)
        => new()
        {
            ["sub"] = user.Key.ToString(),
            ["user_key"] = user.Key.ToString(),
            ["email"] = user.Email,
            ["name"] = user.Name,
        };

    private string Create(string issuer, string audience, Dictionary<string, object> claims)
    {
        var now = DateTime.UtcNow;
        return _handler.CreateToken(new SecurityTokenDescriptor
        {
            Issuer = issuer,
            Audience = audience,
            Claims = claims,
            IssuedAt = now,
            NotBefore = now,
            Expires = now.AddSeconds(LifetimeSeconds),
            SigningCredentials = keys.Credentials,
        });
    }
}
