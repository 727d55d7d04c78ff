/*
 * Reads the user key, email and group ids from a principal's claims, throwing
 * InvalidOperationException when a required claim is missing or malformed.
 */
using System.Security.Claims;

namespace ClaimsManagement.Shared.Extensions;

public static class ClaimsPrincipalExtensions
{
    public static Guid GetUserKey(this ClaimsPrincipal claimsPrincipal)
    {
        // Only the first user_key claim is used, and it must parse as a Guid or the call throws.
        string userKey = claimsPrincipal.FindFirst("user_key")?.Value
            ?? throw new InvalidOperationException("No user key present in token");

        if (Guid.TryParse(userKey, out Guid result))
        {
            return result;
        }

        throw new InvalidOperationException($"User key: {userKey} could not be cast to Guid");
    }

    public static string GetUserEmail(this ClaimsPrincipal claimsPrincipal)
        => claimsPrincipal
            .FindFirst("email")?
            .Value
        ?? throw new InvalidOperationException("No email present in token");

    public static IEnumerable<int> GetUserGroups(this ClaimsPrincipal claimsPrincipal)
    {
        // Select is lazy, so a non-integer group claim throws only when the sequence is
        // enumerated; with no group claims the result is empty.
        return claimsPrincipal
            .FindAll("http://apps.enable.com/claims/user-group")
            .Select(c =>
            {
                string value = c.Value;

                if (int.TryParse(value, out int result))
                {
                    return result;
                }

                throw new InvalidOperationException($"User group: {c} could not be cast to int");
            });
    }
}
