/*
 * MediatR request that checks the given agreement ids for existing claims and is answered with an
 * array of PreExistingClaim records.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Generate.GenerateClaim;

public record GetExistingClaimsRequest(string[] AgreementIds) : IRequest<Result<GetExistingClaimsRequest.PreExistingClaim[]>>
{
    public const string RouteTemplate = "api/check-latest-claims";

    /// <summary>
    /// Value is nullable, so a returned claim may carry no amount.
    /// </summary>
    public record PreExistingClaim(
        Guid Id,
        DateOnly EndDate,
        decimal? Value,
        string ClaimName,
        string AgreementName,
        string CurrencySymbol
    );
}
