/*
 * MediatR request carrying a list of ids and a claims flag; its handler returns a plain Result.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Generate.Shared;

public record UploadCalculationRequest(List<Guid> Ids, bool IsClaims) : IRequest<Result>
{
    public const string RouteTemplate = "api/upload-calculation";
}
