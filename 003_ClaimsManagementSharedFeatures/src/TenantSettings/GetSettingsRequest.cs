/*
 * Parameterless MediatR request whose reply wraps the tenant settings.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.TenantSettings;

public record GetSettingsRequest : IRequest<Result<TenantSettings>>
{
	public const string RouteTemplate = "api/tenant-settings";
}
