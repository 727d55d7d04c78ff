/*
 * Immutable record describing one listed agreement: its identifiers, type, currency, trading
 * partner, start and end dates, auto-scheduler status, category and optional failure reason.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.AgreementsListing.Shared;

public record Agreement(
    string Id,
    string Name,
    int InternalId,
    AgreementType Type,
    string CurrencyCode,
    TradingPartner TradingPartner,
    DateOnly StartDate,
    DateOnly EndDate,
    AgreementAutoSchedulerStatus AgreementAutoSchedulerStatus,
    string Category,
    AutoSchedulerFailedReason? FailedReason,
    bool IsActive,
    string ExternalId
);

/// <summary>
/// The trading partner embedded in each agreement, keyed by a Guid rather than a string.
/// </summary>
public record TradingPartner(Guid Id, string Name);
