// Stands in for the backend's request context: who calls (bearer token user_key) and for which tenant (x-tenant-key header).
using ClaimsManagement.Shared.Extensions;

namespace ClaimsManagement.Server.Endpoints.Shared;

/// <summary>
/// Add an ApiContext parameter to any api handler to get the caller. UserKey comes from the
/// bearer token's user_key claim; TenantKey from the x-tenant-key header (null when absent).
/// Handlers of endpoints marked RequireTenant() use Tenant, which the filter has checked: the
/// header names a tenant the caller belongs to.
/// </summary>
public sealed class ApiContext
{
    public const string TenantHeader = "x-tenant-key";

    private ApiContext(Guid userKey, Guid? tenantKey)
    {
        UserKey = userKey;
        TenantKey = tenantKey;
    }

    public Guid UserKey { get; }

    public Guid? TenantKey { get; }

    /// <summary>The checked tenant of a RequireTenant() endpoint.</summary>
    public Guid Tenant => TenantKey ?? throw new InvalidOperationException("This endpoint needs RequireTenant().");

    public static ValueTask<ApiContext?> BindAsync(HttpContext http)
        => ValueTask.FromResult(FromHttp(http));

    public static ApiContext? FromHttp(HttpContext http)
    {
        if (http.User.FindFirst("user_key") is null)
        {
            return null;
        }

        var userKey = http.User.GetUserKey();
        Guid? tenantKey = Guid.TryParse(http.Request.Headers[TenantHeader].ToString(), out var key) && key != Guid.Empty ? key : null;
        return new ApiContext(userKey, tenantKey);
    }
}
