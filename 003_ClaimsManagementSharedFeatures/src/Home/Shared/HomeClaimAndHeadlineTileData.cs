/*
 * Immutable records for home data: claims with counts per agreement type, totals for outstanding
 * and queried entities, and a count of agreements that failed to schedule.
 */
namespace ClaimsManagement.Shared.Features.Home.Shared {
  using ClaimsManagement.Shared.Features.Shared;

  /// <summary>
  /// Value is nullable here, while the tile totals are not.
  /// </summary>
  public record Claim (Guid Id, decimal? Value, DateTimeOffset GenerationDate, string Name, string TradingPartnerName, AgreementTypeTotal[] AgreementTypeTotals);
  public record AgreementTypeTotal (AgreementType Type, int Count);
  public record HeadlineTilesClaimAndSettlementsData (int OutstandingEntitiesCount, decimal OutstandingEntitiesValue, int QueriedEntitiesCount, decimal QueriedEntitiesValue);
  public record HeadlineTilesAgreementData (int FailedToScheduleAgreementsCount);
}
