/*
 * Marks fields with the resource property names for singular, plural and alternative manage text,
 * then reads those strings by reflection from a public static string property on the given
 * resource type. All three getters follow the same lookup: find the property, check that it is a
 * string, and return its static value. Only the singular name is required, so a missing plural or
 * alternative name gives an empty string rather than an error.
 */
using Enable.Common;
using System.Reflection;

namespace ClaimsManagement.Shared.Attributes;

/// <summary>
/// Allowed only on fields, such as enum members, so it is read per member.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ActivityTileTextAttribute : Attribute
{
    public string? SingularResourceName { get; private set; }

    public string? PluralResourceName { get; private set; }

    public string? AlternativeSingularResourceNameForManage { get; private set; }

    public Type? ResourceType { get; private set; }

    /// <summary>
    /// The plural and alternative names default to null, which makes their getters return an empty
    /// string.
    /// </summary>
    public ActivityTileTextAttribute(string singularResourceName, Type resourceType, string? pluralResourceName = null, string? alternativeSingularResourceNameForManage = null)
    {
        Argument.IsNotNull(singularResourceName);
        Argument.IsNotNull(resourceType);

        SingularResourceName = singularResourceName;
        PluralResourceName = pluralResourceName;
        AlternativeSingularResourceNameForManage = alternativeSingularResourceNameForManage;
        ResourceType = resourceType;
    }

    public string GetSingularString()
    {
        if (SingularResourceName is null)
        {
            throw new ArgumentNullException(nameof(SingularResourceName));
        }
        if (ResourceType is null)
        {
            throw new ArgumentNullException(nameof(ResourceType));
        }

        // Looks up a public static property by name; a name that matches nothing throws
        // InvalidOperationException naming the type and the key.
        var resourceProperty = ResourceType.GetProperty(SingularResourceName, BindingFlags.Public | BindingFlags.Static)
            ?? throw new InvalidOperationException($"The resource type '{ResourceType.FullName}' does not have a publicly visible static property named '{SingularResourceName}'.");

        // Rejects properties that are not strings, so the cast below cannot fail on a wrong type.
        if (resourceProperty.PropertyType != typeof(string))
        {
            throw new InvalidOperationException($"The property '{SingularResourceName}' on resource type '{ResourceType.FullName}' is not a string type.");
        }

        // Passing null as the target reads the static value.
        return (string)resourceProperty.GetValue(null, null)!;
    }

    public string GetPluralString()
    {
        // Unlike the singular getter, a missing plural name simply means no plural text, so it
        // returns before the resource type is checked.
        if (PluralResourceName is null)
        {
            return string.Empty;
        }

        if (ResourceType is null)
        {
            throw new ArgumentNullException(nameof(ResourceType));
        }

        var resourceProperty = ResourceType.GetProperty(PluralResourceName, BindingFlags.Public | BindingFlags.Static)
            ?? throw new InvalidOperationException($"The resource type '{ResourceType.FullName}' does not have a publicly visible static property named '{PluralResourceName}'.");

        if (resourceProperty.PropertyType != typeof(string))
        {
            throw new InvalidOperationException($"The property '{PluralResourceName}' on resource type '{ResourceType.FullName}' is not a string type.");
        }

        return (string)resourceProperty.GetValue(null, null)!;
    }

    public string GetAlternativeStringForManage()
    {
        // Returns empty when no alternative name was set; otherwise it does the same lookup and
        // checks as the other getters.
        if (AlternativeSingularResourceNameForManage is null)
        {
            return string.Empty;
        }

        if (ResourceType is null)
        {
            throw new ArgumentNullException(nameof(ResourceType));
        }

        var resourceProperty = ResourceType.GetProperty(AlternativeSingularResourceNameForManage, BindingFlags.Public | BindingFlags.Static)
            ?? throw new InvalidOperationException($"The resource type '{ResourceType.FullName}' does not have a publicly visible static property named '{AlternativeSingularResourceNameForManage}'.");

        if (resourceProperty.PropertyType != typeof(string))
        {
            throw new InvalidOperationException($"The property '{AlternativeSingularResourceNameForManage}' on resource type '{ResourceType.FullName}' is not a string type.");
        }

        return (string)resourceProperty.GetValue(null, null)!;
    }
}
