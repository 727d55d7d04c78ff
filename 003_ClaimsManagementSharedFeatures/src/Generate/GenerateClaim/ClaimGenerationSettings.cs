/*
 * Record that pairs a generation frequency with a grace period.
 */
namespace ClaimsManagement.Shared.Features.Generate.GenerateClaim;

using ClaimsManagement.Shared.Features.Shared;

public record ClaimGenerationSettings(
    GenerationFrequency Frequency,
    int GracePeriod
);
