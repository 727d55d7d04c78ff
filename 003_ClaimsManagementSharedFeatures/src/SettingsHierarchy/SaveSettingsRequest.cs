/*
 * MediatR request that saves one Settings object and returns a Guid result.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.SettingsHierarchy;

public record SaveSettingsRequest(Settings Settings) : IRequest<Result<Guid>>
{
    public const string RouteTemplate = "api/settings-hierarchy";
}
