namespace ClaimsManagement.Languages.Features.PermissionGroups.Shared {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class PermissionGroupsShared {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PermissionGroupsShared() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ClaimsManagement.Languages.Features.PermissionGroups.Shared.PermissionGroupsShared", typeof(PermissionGroupsShared).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name cannot be longer than 100 characters.
        /// </summary>
        public static string NameCannotBeLongerThan100Characters {
            get {
                return ResourceManager.GetString("NameCannotBeLongerThan100Characters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A permission group with this name already exists.
        /// </summary>
        public static string PermissionGroupNameExistsMessage {
            get {
                return ResourceManager.GetString("PermissionGroupNameExistsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to check the permission group name.
        /// </summary>
        public static string PermissionGroupNameValidationErrorMessage {
            get {
                return ResourceManager.GetString("PermissionGroupNameValidationErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permission group saved.
        /// </summary>
        public static string PermissionGroupSavedMessage {
            get {
                return ResourceManager.GetString("PermissionGroupSavedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A trading partner must be selected.
        /// </summary>
        public static string TradingPartnerMustBeSelected {
            get {
                return ResourceManager.GetString("TradingPartnerMustBeSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to save the permission group.
        /// </summary>
        public static string UnableToSavePermissionGroupMessage {
            get {
                return ResourceManager.GetString("UnableToSavePermissionGroupMessage", resourceCulture);
            }
        }
    }
}
