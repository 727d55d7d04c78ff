/*
 * Maps each enum value's integer, as text like "2", to that value.
 */
namespace ClaimsManagement.Client.Helpers;

public static class EnumHelpers
{
    public static Dictionary<string, TEnum> GetAsDictionary<TEnum>() where TEnum : struct, Enum 
    {
        return Enum.GetValues<TEnum>().ToDictionary(e => ((int)(object)e).ToString());
    }
}
