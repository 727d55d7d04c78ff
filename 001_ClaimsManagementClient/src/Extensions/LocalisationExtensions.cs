/*
 * Reads the user's language code from a culture cookie through a JavaScript interop call. It falls
 * back to the default language code when the cookie is empty, lacks '=' or '|', or the call
 * throws.
 */
using ClaimsManagement.Languages.Infrastructure;
using Microsoft.JSInterop;

namespace ClaimsManagement.Client.Extensions
{
    public static class LocalisationExtensions
    {
        public static async Task<string> GetUserLanguagePreference(this IJSRuntime jSRuntime, CancellationToken cancellationToken = default)
        {
            try
            {
                string cookieString = await jSRuntime.InvokeAsync<string>("cultureCookie.get", cancellationToken);

                if (cookieString == null || cookieString.Length == 0)
                {
                    return DefaultLocaleSettings.LanguageCode;
                }

                // Cookie format => c=en|en
                int languageStartIndex = cookieString.IndexOf('=');
                int languageEndIndex = cookieString.IndexOf('|');

                if (languageStartIndex == -1 || languageEndIndex == -1)
                {
                    return DefaultLocaleSettings.LanguageCode;
                }      

                // Takes the text between the first '=' and the first '|'. For c=en|en, '=' is at
                // index 1 and '|' at index 4, so this is Substring(2, 2), which gives "en".
                return cookieString.Substring(languageStartIndex + 1, languageEndIndex - languageStartIndex - 1);
            }
            catch
            {
                // Catches interop failures and a negative substring length, which happens when '|'
                // comes before '='.
                return DefaultLocaleSettings.LanguageCode;
            }
        }
    }
}
