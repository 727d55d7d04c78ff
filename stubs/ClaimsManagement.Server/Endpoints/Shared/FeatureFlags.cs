// Stands in for the backend's feature-flag service: every flag is read from the "FeatureFlags" section of appsettings.json.
namespace ClaimsManagement.Server.Endpoints.Shared;

public static class FeatureFlags
{
    public const string Section = "FeatureFlags";

    /// <summary>The flag's value; false when the flag is not listed.</summary>
    public static bool IsOn(IConfiguration configuration, string flagName)
        => configuration.GetSection(Section).GetValue<bool?>(flagName) ?? false;
}
