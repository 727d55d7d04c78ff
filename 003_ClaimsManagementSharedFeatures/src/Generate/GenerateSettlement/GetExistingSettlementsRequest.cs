/*
 * Request that sends agreement ids and returns details of existing settlements, built from the
 * nested record.
 */
namespace ClaimsManagement.Shared.Features.Generate.GenerateSettlement;

using System;
using MediatR;

public record GetExistingSettlementsRequest(string[] AgreementIds) : IRequest<Result<GetExistingSettlementsRequest.PreExistingSettlement[]>>
{
    public const string RouteTemplate = "api/check-latest-settlement";

    /// <summary>
    /// Value is nullable, so a settlement can come back without an amount.
    /// </summary>
    public record PreExistingSettlement(
        Guid Id,
        DateOnly EndDate,
        decimal? Value,
        string ClaimName,
        string AgreementName,
        string CurrencySymbol);
}
