/*
 * Asynchronously reports whether a feature, named by string, is enabled.
 */
namespace ClaimsManagement.Client.Infrastructure.FeatureFlags
{
    public interface IFeatureFlagService
    {
        Task<bool> IsEnabled(string feature);
    }
}
