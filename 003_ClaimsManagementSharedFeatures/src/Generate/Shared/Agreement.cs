/*
 * Immutable agreement data; the date helper checks its StartDate and EndDate against each
 * candidate period.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Generate.Shared;

public record Agreement(
    string Id,
    string Name,
    AgreementType AgreementType,
    DateOnly StartDate,
    DateOnly EndDate,
    string CurrencyCode);
