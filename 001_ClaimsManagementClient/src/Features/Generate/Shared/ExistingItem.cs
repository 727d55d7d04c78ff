/*
 * Immutable record of an existing item's id, end date, optional value, names and currency symbol.
 */
namespace ClaimsManagement.Client.Features.Generate.Shared;

public record ExistingItem(Guid Id, DateOnly EndDate, decimal? Value, string Name, string AgreementName, string CurrencySymbol);
