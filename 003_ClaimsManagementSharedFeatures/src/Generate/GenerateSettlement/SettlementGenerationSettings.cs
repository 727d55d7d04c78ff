/*
 * Settlement record that pairs a generation frequency with a grace period.
 */
namespace ClaimsManagement.Shared.Features.Generate.GenerateSettlement;

using ClaimsManagement.Shared.Features.Shared;

public record SettlementGenerationSettings(
    GenerationFrequency Frequency,
    int GracePeriod
);
