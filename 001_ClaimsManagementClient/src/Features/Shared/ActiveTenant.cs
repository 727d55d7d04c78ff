/*
 * Value-equal record carrying a tenant's key, name, image URI and identifier.
 */
namespace ClaimsManagement.Client.Features.Shared;

public record ActiveTenant(Guid Key, string Name, string ImageUri, string TenantIdentifier)
{
}
