/*
 * Holds the fixed relative route template for the feature-flag endpoints.
 */
namespace ClaimsManagement.Shared.Infrastructure.FeatureFlags;

public class FeatureFlagVariables
{
	public const string RouteTemplate = "api/feature-flags";
}
