// Stand-in for Enable.EnumDisplayName: names an enum member by a resource-class string property.
namespace Enable.EnumDisplayName;

[AttributeUsage(AttributeTargets.Field)]
public class EnumDisplayNameAttribute(string resourceName, Type resourceType) : Attribute
{
    public string ResourceName { get; } = resourceName;

    public Type ResourceType { get; } = resourceType;

    public string GetDisplayName() =>
        ResourceType.GetProperty(ResourceName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)?.GetValue(null) as string
        ?? ResourceName;
}
