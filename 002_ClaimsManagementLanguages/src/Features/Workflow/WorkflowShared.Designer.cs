namespace ClaimsManagement.Languages.Features.Workflow {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class WorkflowShared {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WorkflowShared() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ClaimsManagement.Languages.Features.Workflow.WorkflowShared", typeof(WorkflowShared).Assembly);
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
        ///   Looks up a localized string similar to Approval workflow saved.
        /// </summary>
        public static string ApprovalWorkflowSavedMessage {
            get {
                return ResourceManager.GetString("ApprovalWorkflowSavedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Collaborator step.
        /// </summary>
        public static string CollaboratorStep {
            get {
                return ResourceManager.GetString("CollaboratorStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Approval by the trading partner's lead collaborators.
        /// </summary>
        public static string CollaboratorStepTooltip {
            get {
                return ResourceManager.GetString("CollaboratorStepTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove step.
        /// </summary>
        public static string RemoveStep {
            get {
                return ResourceManager.GetString("RemoveStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a workflow group.
        /// </summary>
        public static string SelectWorkflowGroup {
            get {
                return ResourceManager.GetString("SelectWorkflowGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trading partner standing.
        /// </summary>
        public static string TradingPartnerStanding {
            get {
                return ResourceManager.GetString("TradingPartnerStanding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Approval depends on the trading partner's standing.
        /// </summary>
        public static string TradingPartnerStandingTooltip {
            get {
                return ResourceManager.GetString("TradingPartnerStandingTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to save the approval workflow.
        /// </summary>
        public static string UnableToSaveApprovalWorkflowMessage {
            get {
                return ResourceManager.GetString("UnableToSaveApprovalWorkflowMessage", resourceCulture);
            }
        }
    }
}
