/*
 * Holds local storage key names; the Tenant key is the string "Tenant".
 */
namespace ClaimsManagement.Client
{
    public static class LocalStorageConstants
    {
        public const string Tenant = nameof(Tenant);
    }
}
