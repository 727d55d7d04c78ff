/*
 * Supplies one fixed culture name, returned unchanged on every read, as the default language code.
 */
namespace ClaimsManagement.Languages.Infrastructure
{
    public static class DefaultLocaleSettings
    {
        public static string LanguageCode => "en-US";
    }
}
