/*
 * Holds fixed blob storage container names as constants, so every caller uses the same spelling
 * for each one.
 */
namespace ClaimsManagement.Shared.Infrastructure.BlobStorage;

public static class ContainerNames
{
    public const string ApiFiles = "api-files";
    public const string Bronze = "bronze";
    public const string ClaimFiles = "claim-files";
    public const string GeneratedFiles = "generated-files";
    public const string LandingLocation = "landing";
}
