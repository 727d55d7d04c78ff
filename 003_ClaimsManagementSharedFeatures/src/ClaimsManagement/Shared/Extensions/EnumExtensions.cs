/*
 * Reads attributes from enum members by reflection and filters an enum's values per user.
 * GetVisibleEnumValues walks every public static field, skips any field without a
 * VisibilityAttribute, and keeps a value only if ShouldShowEnumForUser passes. GetPermissionMode
 * reports a member's mode, and returns None when the member is unmarked.
 */
using ClaimsManagement.Shared.Attributes;
using ClaimsManagement.Shared.Features.Permissions;
using System.Reflection;

namespace ClaimsManagement.Shared.Extensions
{
    public static class EnumExtensions
    {
        public static T? GetCustomAttribute<T>(this Enum enumValue) where T : Attribute
        {
            // Finds the member's field by its name and takes the first match's attribute of type
            // T, or null if it has none.
            var member = enumValue.GetType().GetMember(enumValue.ToString());
            var attributes = member[0].GetCustomAttributes(typeof(T), false);

            if (attributes.Length == 0)
                return null!;

            return (T)attributes[0];
        }

        public static IEnumerable<T> GetVisibleEnumValues<T>(UserType userType, PermissionMode mode) where T : Enum
        {
            var enumType = typeof(T);
            var enumFields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

            foreach (var field in enumFields)
            {
                var visibilityAttribute = field.GetCustomAttribute<VisibilityAttribute>();
                // Reading a static enum field with a null target yields its boxed value.
                var value = field.GetValue(null);

                if (visibilityAttribute is not null
                    && value is not null
                    && ShouldShowEnumForUser(visibilityAttribute, userType, mode))
                {
                    yield return (T)value;
                }
            }
        }

        public static PermissionMode GetPermissionMode<T>(this T enumToCheck) where T : Enum
        {
            var enumField = typeof(T).GetField(enumToCheck.ToString());
            var enumMemberAttribute = enumField?.GetCustomAttribute<VisibilityAttribute>();

            return enumMemberAttribute == null ? PermissionMode.None : enumMemberAttribute.PermissionMode;
        }

        private static bool ShouldShowEnumForUser(VisibilityAttribute visibilityAttribute, UserType userType, PermissionMode mode)
        {
            if (!visibilityAttribute.IsVisible)
                return false;

            // Hidden from collaborators unless ShowToCollaborators is set; other user types pass
            // this check.
            if (!visibilityAttribute.ShowToCollaborators && userType == UserType.Collaborator)
                return false;

            // An attribute mode of None shows the value in every mode; otherwise the mode must
            // match, so a Claims-only value is hidden when Settlements is requested.
            if (visibilityAttribute.PermissionMode != PermissionMode.None && visibilityAttribute.PermissionMode != mode)
                return false;

            return true;
        }
    }
}
