// Stand-in for Enable.EnumDisplayName: reads a member's EnumDisplayNameAttribute, else its name.
using System.Reflection;

namespace Enable.EnumDisplayName;

public static class EnumExtensions
{
    public static string GetDisplayName(this Enum value)
    {
        if (value is null)
        {
            return string.Empty;
        }

        var field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<EnumDisplayNameAttribute>()?.GetDisplayName() ?? value.ToString();
    }
}
