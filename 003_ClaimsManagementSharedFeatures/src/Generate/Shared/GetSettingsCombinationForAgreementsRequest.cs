/*
 * MediatR request whose handler returns a Result of ClaimGenerationSettings for the given
 * agreement ids, optional trading partner and claims flag.
 */
using ClaimsManagement.Shared.Features.Generate.GenerateClaim;
using MediatR;

namespace ClaimsManagement.Shared.Features.Generate.Shared;

public record GetSettingsCombinationForAgreementsRequest(Guid? TradingPartnerId, string[] AgreementIds, bool IsClaims) : IRequest<Result<ClaimGenerationSettings>>
{
    public const string RouteTemplate = "api/get-settings-combination-for-agreements";
}
