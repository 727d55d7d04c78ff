/*
 * Renders and saves the settings-hierarchy page. An admin picks a scope (tenant level, a trading
 * partner, an agreement type and optionally a sub-type) and edits the scheduling, tax, ERP column,
 * workflow, posting and granularity settings for that scope. OnInitializedAsync reads feature
 * flags; OnParametersSetAsync then checks permissions and loads tenant details, custom calendars,
 * optional dimensions and finally the settings for the scope. Each scope change calls GetSettings,
 * which stores the response in _settingsFromRequest, sets the per-section inherit flags and
 * refills every section's fields from own or inherited values. On submit the fields are validated,
 * copied into _settings with inherited sections nulled, sent, and the snapshot is patched with the
 * returned id.
 */
using System.Linq.Expressions;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PartnerPicker;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.SettingsHierarchy;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Accordion;
using Enable.Design.Forms;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using static ClaimsManagement.Client.Helpers.EnumHelpers;
using static ClaimsManagement.Shared.Features.SettingsHierarchy.GetSettingsRequest;
using static ClaimsManagement.Shared.Features.SettingsHierarchy.GetTenantDetailsRequest;
using AgreementSubType = ClaimsManagement.Shared.Features.SettingsHierarchy.GetTenantDetailsRequest.AgreementSubType;

namespace ClaimsManagement.Client.Features.SettingsHierarchy
{
    /// <summary>
    /// The page is routed under the tenant identifier segment and requires an authenticated user.
    /// GetPermissions also sends any user who is not a platform or tenant admin back to the tenant
    /// home page.
    /// </summary>
    [Authorize]
    [Route("/{TenantIdentifier}/settings-hierarchy")]
    public class SettingsHierarchy : ComponentBase
    {
        /// <summary>
        /// Cascaded tenant. Until it arrives, OnParametersSetAsync skips all loading, LoadingWhile
        /// stays true and the save button stays disabled. The render helpers read
        /// ShowSettlementsInsteadOfClaims from it directly to swap claim wording for settlement
        /// wording.
        /// </summary>
        [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; }
        [Inject] private BreadcrumbsState BreadcrumbsState { get; set; }
        [Inject] private NavigationManager NavManager { get; set; }
        [Inject] private IFeatureFlagService FeatureFlagService { get; set; }
        [Inject] private IPermissionsService PermissionsService { get; set; }
        [Inject] private IMediator Mediator { get; set; }
        [Inject] private EnableToastService ToastService { get; set; }
        /// <summary>
        /// Route value. It is only used to build the home URL when the user lacks admin rights.
        /// </summary>
        [Parameter] public string TenantIdentifier { get; set; }
        /// <summary>
        /// Shared by the EditForm's id and the save button's form attribute, which is how the
        /// button, rendered outside the form, submits it.
        /// </summary>
        private const string EditSettingsFormId = "EditSettingsForm";
        /// <summary>
        /// _isLoading covers the whole page during OnParametersSetAsync, _isSaving covers one save
        /// call, and _loadingSettings covers only the settings form while GetSettings waits for a
        /// response.
        /// </summary>
        private bool _isLoading;
        private bool _isSaving;
        private bool _loadingSettings;
        /// <summary>
        /// Model bound to the EditForm and sent as the save payload. Loading sets only its Id;
        /// UpdateSettingsModelForSave writes the other properties just before each save.
        /// </summary>
        private Settings _settings = new();
        /// <summary>
        /// Snapshot of the last loaded or saved settings for the current scope, holding both the
        /// scope's own values and the values it would inherit. Every inherit checkbox handler reads
        /// from it to refill its fields, so the page can switch between own and inherited values
        /// without sending a new request.
        /// </summary>
        private SettingsWithInheritedValues _settingsFromRequest;
        private Dictionary<Guid, string> _customCalendars;
        private TenantDetails _tenantDetails;
        private string _customCalendarValidationMessage;
        /// <summary>
        /// Sub-types offered for the selected agreement type. The list is refilled from tenant
        /// details on each agreement type change, and an empty list disables the sub-type select
        /// and blanks its default text.
        /// </summary>
        private List<AgreementSubType> _agreementSubTypeOptions = new();
        /// <summary>
        /// Option maps for the enum selects. The Remove calls elsewhere in this class treat their
        /// keys as the enum's integer value in text. _frequencies loses OneOff during
        /// initialisation.
        /// </summary>
        private readonly Dictionary<string, AgreementType> _agreementTypes = GetAsDictionary<AgreementType>();
        private readonly Dictionary<string, GenerationFrequency> _frequencies = GetAsDictionary<GenerationFrequency>();
        /// <summary>
        /// Rebuilt by DetermineGroupingLevelsToShow for the current scope.
        /// SettingsCombinationIsValid rejects any grouping level that is missing from it.
        /// </summary>
        private Dictionary<string, GroupingLevel> _groupingLevels = new();
        /// <summary>
        /// Holds one entry per tenant-defined ERP column. GetColumnHeadersToShow builds it and
        /// HandleErpColumnValueChange edits it in place. At tenant level, or when not inheriting,
        /// it becomes the saved ERP values.
        /// </summary>
        private Dictionary<string, string> _erpHeaderValues = new();
        /// <summary>
        /// Keyed by tax code, with the placeholder entry under _defaultTaxId first.
        /// DetermineTaxesToShowAndDefault fills it once tenant details arrive.
        /// </summary>
        private Dictionary<string, SelectedTax> _taxesToShow = new();
        /// <summary>
        /// Loaded only when the granularity flag is on. While it is null, the dimension select is
        /// hidden and any dimension selection falls back to _defaultDimensionId.
        /// </summary>
        private Dictionary<string, string> _granularityDimensions;
        private readonly Dictionary<string, GranularityLevel> _granularityLevels = GetAsDictionary<GranularityLevel>();
        /// <summary>
        /// Selection fields that mirror what the controls show. They are refilled from
        /// _settingsFromRequest after each load and copied into _settings only on save.
        /// </summary>
        private AgreementType? _selectedAgreementType;
        private Guid? _selectedTradingPartner;
        private int _selectedGroupingLevel;
        private string _selectedTax;
        private Guid? _selectedWorkflow;
        private AgreementSubType _selectedAgreementSubType;
        private Guid? _selectedCalendar;

        /// <summary>
        /// Initial values shown until the first settings load overwrites them.
        /// </summary>
        private int _selectedFrequency = (int)GenerationFrequency.Monthly;
        private int _selectedGracePeriod = 1;
        private bool _preApprovalRequired;
        private bool _requiresPosting;
        private int _selectedGranularityLevel;
        private string _selectedGranularityDimension;
        /// <summary>
        /// Placeholder tax entry meaning no tax code. Its Code is the localized NoTaxCodeSelected
        /// text, which RenderTaxSection compares against to tell it apart from real taxes.
        /// </summary>
        private readonly SelectedTax _defaultTax = new (Languages.Features.SettingsHierarchy.SettingsHierarchy.NoTaxCodeSelected, decimal.Zero);
        private readonly string _defaultTaxId = Guid.Empty.ToString();
        /// <summary>
        /// Workflow id chosen when the wanted workflow is missing from the tenant's workflow
        /// groups.
        /// </summary>
        private Guid _defaultWorkflowId;
        private readonly string _defaultDimensionId = Guid.Empty.ToString();
        /// <summary>
        /// Feature flags read once in OnInitializedAsync. They gate the grouping level select, the
        /// ERP section, and the granularity section together with its dimension load.
        /// </summary>
        private bool _enableAutoScheduler;
        private bool _configurableErpColumnsFunctionalityEnabled;
        private bool _claimGranularityEnabled;

        private bool SaveButtonDisabled => ActiveTenant is null || _isSaving;

        private string SaveMessage => _isSaving
            ? Languages.General.General.Saving
            : Languages.General.General.Save;

        /// <summary>
        /// Tenant level means neither a partner nor an agreement type is chosen. A sub-type cannot
        /// be set without an agreement type, because its options are empty then. At this level the
        /// inherit checkboxes are hidden, and every field is editable and saved even if a loaded
        /// inherit flag is still true.
        /// </summary>
        private bool IsTenantLevelSetting => _selectedTradingPartner is null &&
                                             _selectedAgreementType is null;

        /// <summary>
        /// The tax, ERP and workflow sections render only when tenant details list at least one
        /// item of that kind. Each of these properties is false while tenant details are not
        /// loaded.
        /// </summary>
        private bool TenantHasTaxConfigured =>
            _tenantDetails?.TaxValues is not null && _tenantDetails.TaxValues.Any();
        private bool TenantHasErpColumnsConfigured =>
            _tenantDetails?.AdditionalErpOutputColumns is not null && _tenantDetails.AdditionalErpOutputColumns.Any();
        private bool TenantHasWorkflowConfigured =>
            _tenantDetails?.WorkflowGroups is not null && _tenantDetails.WorkflowGroups.Any();

        /// <summary>
        /// The no-tax placeholder option is offered at tenant level. Below it, the option is
        /// offered only while the placeholder is the current selection, so a scope that already has
        /// a real tax cannot pick the placeholder from the list.
        /// </summary>
        private bool ShowDefaultTaxSettings => _selectedTax == _defaultTaxId || IsTenantLevelSetting;

        /// <summary>
        /// Per-section inherit flags. MapResultToVariables sets them according to which own values
        /// the loaded row lacks, and the section checkboxes toggle them. They disable and null out
        /// fields only below tenant level.
        /// </summary>
        private bool _inheritSchedulingSettings;
        private bool _inheritTaxSettings;
        private bool _inheritErpHeaderSettings;
        private bool _inheritWorkflowSettings;
        private bool _inheritRequiresPostingSettings;
        private bool _inheritGranularitySettings;

        private bool DisableAgreementSubTypeSelection => _agreementSubTypeOptions.Count == 0;

        private string SubTypeSelectionDefaultOptionText =>
            DisableAgreementSubTypeSelection
                ? string.Empty
                : Languages.Features.SettingsHierarchy.SettingsHierarchy.AllAgreementSubtypes;

        /// <summary>
        /// Sequence numbers are hand-assigned literals that must stay fixed per call site for
        /// Blazor's render diffing, and the loops reuse the same numbers on each iteration.
        /// LoadingWhile is true during the initial load and before the cascaded tenant arrives; the
        /// panels below read ActiveTenant members without null checks.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayOnceLoaded>(0);
            builder.AddComponentParameter(1, "LoadingWhile", _isLoading || ActiveTenant == null);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "grow pl-8 flex flex-col h-[calc(100%-4rem)] overflow-hidden");
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "flex flex-row grow overflow-hidden");
                // The selection panel on the left picks the scope and the settings panel on the
                // right edits it. The control region with the save button sits below both.
                RenderSelectionPanel(content);
                RenderSettingsPanel(content);
                content.CloseElement();
                content.CloseElement();
                RenderControlRegion(content);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Scope pickers for partner, agreement type and sub-type. Each of their change callbacks
        /// reloads settings for the new scope.
        /// </summary>
        private void RenderSelectionPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "w-2/5 2xl:w-1/2 pt-8 pb-8");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pr-8 border-r border-steel-20 overflow-hidden h-full");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mb-5");
            builder.OpenElement(13, "h1");
            builder.AddMarkupContent(14, Languages.Features.SettingsHierarchy.SettingsHierarchy.SettingsHierarchyTitle);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "mb-5");
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "block");
            builder.AddContent(20, ActiveTenant.ShowSettlementsInsteadOfClaims
                ? Languages.Features.SettingsHierarchy.SettingsHierarchy.SettlementDescription
                : Languages.Features.SettingsHierarchy.SettingsHierarchy.Description);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "eds-form-group fs-exclude");
            builder.OpenElement(24, "label");
            builder.AddAttribute(25, "class", "block eds-input__label");
            builder.AddAttribute(26, "for", "partner-name");
            builder.AddContent(27, Languages.General.General.Partner);
            builder.CloseElement();
            builder.OpenComponent<PartnerPicker>(29);
            builder.AddComponentParameter(30, "IsMultiSelect", false);
            builder.AddComponentParameter(31, "IsAdminPage", true);
            builder.AddComponentParameter(32, "PlaceholderText", Languages.General.General.AllTradingPartners);
            // Picking or clearing a partner sets _selectedTradingPartner and reloads settings. The
            // agreement type and sub-type selections are kept.
            builder.AddComponentParameter(33, "OnSingleTradingPartnersSelected", EventCallback.Factory.Create<Guid>(this, OnTradingPartnerChange));
            builder.AddComponentParameter(34, "OnTradingPartnersCleared", EventCallback.Factory.Create(this, OnTradingPartnerCleared));
            builder.AddComponentParameter(35, "Id", "partner-name");
            builder.AddComponentParameter(36, "Appearance", "square");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "eds-form-group mt-5");
            builder.OpenComponent<Select<AgreementType?>>(40);
            builder.AddComponentParameter(41, "label", Languages.General.General.AgreementType);
            // Text is greyed while no agreement type is selected, matching the all-agreement-types
            // default option.
            builder.AddComponentParameter(42, "class", _selectedAgreementType is null ? "eds-input text-steel-60" : "eds-input");
            // SelectOptionChanged receives the raw option value and drives the reload, while
            // ValueChanged only stores the typed value.
            builder.AddComponentParameter(43, "SelectOptionChanged", EventCallback.Factory.Create<string>(this, OnAgreementTypeChange));
            builder.AddComponentParameter(44, "DefaultOptionText", Languages.General.General.AllAgreementTypes);
            builder.AddComponentParameter(45, "Value", _selectedAgreementType);
            builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<AgreementType?>(this, value => { _selectedAgreementType = value; }));
            builder.AddComponentParameter(47, "ValueExpression", (Expression<Func<AgreementType?>>)(() => _selectedAgreementType));
            builder.AddComponentParameter(48, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var agreementType in _agreementTypes)
                {
                    options.OpenElement(49, "option");
                    options.AddAttribute(50, "class", "agreements-option text-black");
                    options.AddAttribute(51, "value", agreementType.Key);
                    options.AddContent(52, agreementType.Value.GetDisplayName());
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "eds-form-group mt-5");
            builder.OpenComponent<Select<AgreementSubType>>(56);
            builder.AddComponentParameter(57, "label", Languages.General.General.AgreementSubType);
            builder.AddComponentParameter(58, "class", _selectedAgreementSubType is null ? "eds-input text-steel-60" : "eds-input");
            builder.AddComponentParameter(59, "SelectOptionChanged", EventCallback.Factory.Create<string>(this, OnAgreementSubTypeChange));
            builder.AddComponentParameter(60, "DefaultOptionText", SubTypeSelectionDefaultOptionText);
            // Disabled when the chosen agreement type has no sub-types, which includes the case
            // where no agreement type is chosen.
            builder.AddComponentParameter(61, "Disable", DisableAgreementSubTypeSelection);
            builder.AddComponentParameter(62, "TooltipText", Languages.Features.SettingsHierarchy.SettingsHierarchy.AgreementSubtypeToolTip);
            builder.AddComponentParameter(63, "Value", _selectedAgreementSubType);
            builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<AgreementSubType>(this, value => { _selectedAgreementSubType = value; }));
            builder.AddComponentParameter(65, "ValueExpression", (Expression<Func<AgreementSubType>>)(() => _selectedAgreementSubType));
            builder.AddComponentParameter(66, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var subType in _agreementSubTypeOptions)
                {
                    options.OpenElement(67, "option");
                    options.AddAttribute(68, "class", "agreements-option text-black");
                    // The option value is the sub-type's CosmosId. OnAgreementSubTypeChange parses
                    // it back and looks it up in this same list.
                    options.AddAttribute(69, "value", subType.CosmosId);
                    options.AddContent(70, subType.Name);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderSettingsPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "flex-1 w-3/5 2xl:w-1/2 pl-8 pt-[4.75rem] pr-8 pb-8 overflow-y-auto overflow-x-hidden");
            builder.OpenComponent<EditForm>(74);
            builder.AddComponentParameter(75, "id", EditSettingsFormId);
            // The model is the _settings instance. OnValidSubmit runs SaveSettings, which makes
            // its own checks before sending.
            builder.AddComponentParameter(76, "Model", _settings);
            builder.AddComponentParameter(77, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveSettings));
            builder.AddAttribute(78, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DisplayOnceLoaded>(79);
                // Only the form content waits on GetSettings, so the scope pickers stay usable
                // during a reload.
                form.AddComponentParameter(80, "LoadingWhile", _loadingSettings);
                form.AddAttribute(81, "ChildContent", (RenderFragment)(sections =>
                {
                    RenderSchedulingSection(sections);

                    // Sections appear according to tenant data and flags. Scheduling always shows.
                    // Tax shows when the tenant has tax values, ERP when its flag is on and
                    // columns exist, workflow when groups exist, and granularity when its flag is
                    // on.
                    if (TenantHasTaxConfigured)
                    {
                        RenderTaxSection(sections);
                    }

                    if (_configurableErpColumnsFunctionalityEnabled && TenantHasErpColumnsConfigured)
                    {
                        RenderErpSection(sections);
                    }

                    if (TenantHasWorkflowConfigured && _tenantDetails != null)
                    {
                        RenderWorkflowSection(sections);
                    }

                    if (_claimGranularityEnabled)
                    {
                        RenderGranularitySection(sections);
                    }
                }));
                form.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderSchedulingSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Accordion>(82);
            builder.AddComponentParameter(83, "Open", true);
            builder.AddComponentParameter(84, "HeadingSize", default(Accordion.AccordionHeadingSize));
            builder.AddAttribute(85, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenElement(86, "h2");
                header.AddAttribute(87, "class", "m-0 mt-4");
                header.AddAttribute(88, "id", "scheduling-section");
                header.AddContent(89, Languages.Features.SettingsHierarchy.SettingsHierarchy.SchedulingDefaults);
                header.CloseElement();
            }));
            builder.AddAttribute(90, "ChildContent", (RenderFragment)(content =>
            {
                // Shows the message from GetCustomCalendarValidationMessage above the scheduling
                // fields; a null message hides the block.
                if (_customCalendarValidationMessage != null)
                {
                    content.OpenElement(91, "div");
                    content.AddAttribute(92, "class", "mb-2");
                    content.OpenElement(93, "eds-info-message");
                    content.AddAttribute(94, "status", "error");
                    content.AddAttribute(95, "display", "block");
                    content.AddAttribute(96, "message", _customCalendarValidationMessage);
                    content.CloseElement();
                    content.CloseElement();
                }

                content.OpenElement(97, "fieldset");
                content.AddAttribute(98, "class", "eds-fieldset pl-0 mt-0");
                content.OpenElement(99, "div");
                content.AddAttribute(100, "class", "eds-grid-form eds-grid--size-65");
                content.OpenElement(101, "div");

                // The inherit checkbox exists only below tenant level. Toggling it reloads the
                // scheduling fields from own or inherited values through
                // HandleSchedulingInheritanceChange, which also rebuilds the grouping level
                // options.
                if (!IsTenantLevelSetting)
                {
                    content.OpenElement(102, "div");
                    content.AddAttribute(103, "class", "eds-form-group eds-checkbox-form-group");
                    content.OpenComponent<Checkbox>(104);
                    content.AddComponentParameter(105, "Label", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritSettings);
                    content.AddComponentParameter(106, "TooltipText", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritanceCheckboxTooltip);
                    content.AddComponentParameter(107, "Value", _inheritSchedulingSettings);
                    content.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
                    {
                        _inheritSchedulingSettings = value;
                        HandleSchedulingInheritanceChange();
                    }));
                    content.AddComponentParameter(109, "ValueExpression", (Expression<Func<bool>>)(() => _inheritSchedulingSettings));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.OpenElement(110, "div");
                content.AddAttribute(111, "class", "eds-form-group");
                content.OpenComponent<Select<int>>(112);
                content.AddComponentParameter(113, "label", Languages.General.General.Frequency);
                content.AddComponentParameter(114, "class", "eds-input");
                content.AddComponentParameter(115, "Name", "frequency");
                // Each scheduling control is locked while inheriting below tenant level. At tenant
                // level a leftover true flag is ignored.
                content.AddComponentParameter(116, "Disable", _inheritSchedulingSettings && !IsTenantLevelSetting);
                content.AddComponentParameter(117, "SelectedOption", _selectedFrequency);
                // Choosing a frequency also resets the custom calendar and its validation message
                // through OnFrequencyTypeChange.
                content.AddComponentParameter(118, "SelectOptionChanged", EventCallback.Factory.Create<string>(this, OnFrequencyTypeChange));
                content.AddComponentParameter(119, "Value", _selectedFrequency);
                content.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _selectedFrequency = value; }));
                content.AddComponentParameter(121, "ValueExpression", (Expression<Func<int>>)(() => _selectedFrequency));
                content.AddAttribute(122, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var frequency in _frequencies)
                    {
                        options.OpenElement(123, "option");
                        options.AddAttribute(124, "value", frequency.Key);
                        options.AddContent(125, frequency.Value.GetDisplayName());
                        options.CloseElement();
                    }
                }));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(127, "div");
                content.AddAttribute(128, "class", "eds-form-group");
                content.OpenElement(129, "div");
                content.AddAttribute(130, "class", "eds-form-group-header");
                content.OpenElement(131, "label");
                content.AddAttribute(132, "class", "block eds-input__label");
                content.AddAttribute(133, "for", "grace-period");
                content.AddContent(134, Languages.General.General.GracePeriod);
                content.CloseElement();
                content.AddMarkupContent(135, "<i class=\"eds-help-icon\" tabindex=\"0\"></i>");
                content.OpenElement(136, "span");
                content.AddAttribute(137, "id", "help-text");
                content.AddAttribute(138, "class", "eds-validation-text");
                content.AddContent(139, ActiveTenant.ShowSettlementsInsteadOfClaims
                    ? Languages.General.General.SettlementGracePeriodHelpText
                    : Languages.General.General.GracePeriodHelpText);
                content.CloseElement();
                content.CloseElement();
                // A non-numeric entry shows ParsingErrorMessage. The 1 to 31 range is enforced
                // only at save time, by SettingsCombinationIsValid.
                content.OpenComponent<InputNumber<int>>(141);
                content.AddComponentParameter(142, "class", "eds-input");
                content.AddComponentParameter(143, "id", "grace-period");
                content.AddComponentParameter(144, "ParsingErrorMessage", Languages.General.General.GracePeriodMustBeAValidNumber);
                content.AddComponentParameter(145, "disabled", _inheritSchedulingSettings && !IsTenantLevelSetting);
                content.AddComponentParameter(146, "Value", _selectedGracePeriod);
                content.AddComponentParameter(147, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _selectedGracePeriod = value; }));
                content.AddComponentParameter(148, "ValueExpression", (Expression<Func<int>>)(() => _selectedGracePeriod));
                content.CloseComponent();
                content.CloseElement();

                // The grouping level control shows only with the auto-scheduler flag, but
                // validation and save still use _selectedGroupingLevel when the control is hidden.
                if (_enableAutoScheduler)
                {
                    content.OpenElement(149, "div");
                    content.AddAttribute(150, "class", "eds-form-group");
                    content.OpenComponent<Select<int>>(151);
                    content.AddComponentParameter(152, "label", Languages.Features.SettingsHierarchy.SettingsHierarchy.GroupingLevel);
                    content.AddComponentParameter(153, "id", "grouping-level");
                    content.AddComponentParameter(154, "class", "eds-input");
                    content.AddComponentParameter(155, "TooltipText", ActiveTenant.ShowSettlementsInsteadOfClaims
                        ? Languages.Features.SettingsHierarchy.SettingsHierarchy.GroupingLevelHelpTextSettlement
                        : Languages.Features.SettingsHierarchy.SettingsHierarchy.GroupingLevelHelpText);
                    content.AddComponentParameter(156, "Disable", _inheritSchedulingSettings && !IsTenantLevelSetting);
                    content.AddComponentParameter(157, "SelectedOption", _selectedGroupingLevel);
                    content.AddComponentParameter(158, "Value", _selectedGroupingLevel);
                    content.AddComponentParameter(159, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _selectedGroupingLevel = value; }));
                    content.AddComponentParameter(160, "ValueExpression", (Expression<Func<int>>)(() => _selectedGroupingLevel));
                    content.AddAttribute(161, "ChildContent", (RenderFragment)(options =>
                    {
                        // Options come from the scope-filtered _groupingLevels, so a level removed
                        // for this scope cannot be chosen here.
                        foreach (var groupingLevel in _groupingLevels)
                        {
                            options.OpenElement(162, "option");
                            options.AddAttribute(163, "value", groupingLevel.Key);
                            options.AddContent(164, groupingLevel.Value.GetDisplayName());
                            options.CloseElement();
                        }
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                }

                // The calendar select appears only for the custom-calendar frequency and only once
                // calendars have loaded, so a failed calendar load keeps it hidden.
                if (UseCustomCalendarInsteadOfFrequency(_selectedFrequency) && _customCalendars != null)
                {
                    content.OpenElement(165, "div");
                    content.AddAttribute(166, "class", "eds-form-group");
                    content.OpenComponent<Select<Guid?>>(167);
                    content.AddComponentParameter(168, "label", Languages.General.General.CustomCalendar);
                    content.AddComponentParameter(169, "class", "eds-input");
                    content.AddComponentParameter(170, "Name", "custom-calendar");
                    content.AddComponentParameter(171, "Disable", _inheritSchedulingSettings && !IsTenantLevelSetting);
                    content.AddComponentParameter(172, "TooltipText", ActiveTenant.ShowSettlementsInsteadOfClaims
                        ? Languages.Features.SettingsHierarchy.SettingsHierarchy.CustomCalendarHelpTextSettlement
                        : Languages.Features.SettingsHierarchy.SettingsHierarchy.CustomCalendarHelpTextClaim);
                    content.AddComponentParameter(173, "SelectedOption", _selectedCalendar);
                    content.AddComponentParameter(174, "SelectOptionChanged", EventCallback.Factory.Create<string>(this, OnCustomCalendarChange));
                    content.AddComponentParameter(175, "Value", _selectedCalendar);
                    content.AddComponentParameter(176, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { _selectedCalendar = value; }));
                    content.AddComponentParameter(177, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedCalendar));
                    content.AddAttribute(178, "ChildContent", (RenderFragment)(options =>
                    {
                        foreach (var calendar in _customCalendars)
                        {
                            options.OpenElement(179, "option");
                            options.AddAttribute(180, "value", calendar.Key);
                            options.AddContent(181, calendar.Value);
                            options.CloseElement();
                        }
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderTaxSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Accordion>(182);
            builder.AddComponentParameter(183, "Open", true);
            builder.AddComponentParameter(184, "HeadingSize", default(Accordion.AccordionHeadingSize));
            builder.AddAttribute(185, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenElement(186, "h2");
                header.AddAttribute(187, "class", "m-0 mt-4");
                header.AddAttribute(188, "id", "tax-section");
                header.AddContent(189, Languages.Features.SettingsHierarchy.SettingsHierarchy.TaxDefaults);
                header.CloseElement();
            }));
            builder.AddAttribute(190, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(191, "fieldset");
                content.AddAttribute(192, "class", "eds-fieldset pl-0 mt-0");
                content.OpenElement(193, "div");
                content.AddAttribute(194, "class", "eds-grid-form eds-grid--size-65");
                content.OpenElement(195, "div");

                // Toggling tax inheritance re-derives the selected tax code through
                // AttemptToSelectTaxFromSettings.
                if (!IsTenantLevelSetting)
                {
                    content.OpenElement(196, "div");
                    content.AddAttribute(197, "class", "eds-form-group eds-checkbox-form-group");
                    content.OpenComponent<Checkbox>(198);
                    content.AddComponentParameter(199, "Label", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritSettings);
                    content.AddComponentParameter(200, "TooltipText", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritanceCheckboxTooltip);
                    content.AddComponentParameter(201, "Id", "tax-inherit-checkbox");
                    content.AddComponentParameter(202, "Value", _inheritTaxSettings);
                    content.AddComponentParameter(203, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
                    {
                        _inheritTaxSettings = value;
                        AttemptToSelectTaxFromSettings();
                    }));
                    content.AddComponentParameter(204, "ValueExpression", (Expression<Func<bool>>)(() => _inheritTaxSettings));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.OpenElement(205, "div");
                content.AddAttribute(206, "class", "eds-form-group");
                content.OpenComponent<Select<string>>(207);
                content.AddComponentParameter(208, "label", Languages.Features.SettingsHierarchy.SettingsHierarchy.TaxCode);
                content.AddComponentParameter(209, "class", "eds-input");
                content.AddComponentParameter(210, "Name", "tax-code-selection");
                content.AddComponentParameter(211, "SelectedOption", _selectedTax);
                content.AddComponentParameter(212, "Disable", _inheritTaxSettings && !IsTenantLevelSetting);
                content.AddComponentParameter(213, "Value", _selectedTax);
                content.AddComponentParameter(214, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _selectedTax = value; }));
                content.AddComponentParameter(215, "ValueExpression", (Expression<Func<string>>)(() => _selectedTax));
                content.AddComponentParameter(216, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var tax in _taxesToShow)
                    {
                        // Real taxes show as code plus rate in parentheses. The placeholder is
                        // recognised by its Code matching the no-tax text, is shown without a
                        // rate, and appears only when ShowDefaultTaxSettings allows it.
                        if (tax.Value.Code != Languages.Features.SettingsHierarchy.SettingsHierarchy.NoTaxCodeSelected)
                        {
                            options.OpenElement(217, "option");
                            options.AddAttribute(218, "class", "tax-option");
                            options.AddAttribute(219, "value", tax.Key);
                            options.AddContent(220, tax.Value.Code);
                            options.AddContent(221, " (");
                            options.AddContent(222, tax.Value.Rate);
                            options.AddContent(223, ")");
                            options.CloseElement();
                        }
                        else if (ShowDefaultTaxSettings)
                        {
                            options.OpenElement(224, "option");
                            options.AddAttribute(225, "class", "tax-option");
                            options.AddAttribute(226, "value", tax.Key);
                            options.AddContent(227, tax.Value.Code);
                            options.CloseElement();
                        }
                    }
                }));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderErpSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Accordion>(228);
            builder.AddComponentParameter(229, "Open", true);
            builder.AddComponentParameter(230, "HeadingSize", default(Accordion.AccordionHeadingSize));
            builder.AddAttribute(231, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenElement(232, "h2");
                header.AddAttribute(233, "class", "m-0 mt-4");
                header.AddAttribute(234, "id", "erp-section");
                header.AddContent(235, Languages.Features.SettingsHierarchy.SettingsHierarchy.ErpDefaults);
                header.CloseElement();
            }));
            builder.AddAttribute(236, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(237, "fieldset");
                content.AddAttribute(238, "class", "eds-fieldset pl-0 mt-0");
                content.OpenElement(239, "div");
                content.AddAttribute(240, "class", "eds-grid-form eds-grid--size-65");
                content.OpenElement(241, "div");

                if (!IsTenantLevelSetting)
                {
                    content.OpenElement(242, "div");
                    content.AddAttribute(243, "class", "eds-form-group eds-checkbox-form-group");
                    content.OpenComponent<Checkbox>(244);
                    content.AddComponentParameter(245, "Label", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritSettings);
                    content.AddComponentParameter(246, "TooltipText", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritanceCheckboxTooltip);
                    content.AddComponentParameter(247, "Id", "erp-inherit-checkbox");
                    content.AddComponentParameter(248, "Value", _inheritErpHeaderSettings);
                    content.AddComponentParameter(249, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
                    {
                        _inheritErpHeaderSettings = value;
                        // Toggling ERP inheritance rebuilds _erpHeaderValues from own or inherited
                        // column values, which discards unsaved edits in the inputs.
                        GetColumnHeadersToShow();
                    }));
                    content.AddComponentParameter(250, "ValueExpression", (Expression<Func<bool>>)(() => _inheritErpHeaderSettings));
                    content.CloseComponent();
                    content.CloseElement();
                }

                // One text input per tenant column, labelled by the column name. Edits arrive
                // through onchange, so each value is stored when the input commits its change, not
                // on every keystroke.
                foreach (var columnHeaderToShow in _erpHeaderValues)
                {
                    content.OpenElement(251, "div");
                    content.AddAttribute(252, "class", "eds-form-group");
                    content.OpenElement(253, "label");
                    content.AddAttribute(254, "class", "block eds-input__label");
                    content.AddAttribute(255, "for", columnHeaderToShow);
                    content.AddContent(256, columnHeaderToShow.Key);
                    content.CloseElement();
                    content.OpenElement(258, "input");
                    content.AddAttribute(259, "type", "text");
                    content.AddAttribute(260, "class", "eds-input");
                    content.AddAttribute(261, "id", columnHeaderToShow);
                    content.AddAttribute(262, "disabled", _inheritErpHeaderSettings && !IsTenantLevelSetting);
                    // The lambda captures this iteration's column key, so each input writes only
                    // to its own entry.
                    content.AddAttribute(263, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleErpColumnValueChange(e, columnHeaderToShow.Key)));
                    content.AddAttribute(264, "value", columnHeaderToShow.Value);
                    content.CloseElement();
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderWorkflowSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Accordion>(265);
            builder.AddComponentParameter(266, "Open", true);
            builder.AddComponentParameter(267, "HeadingSize", default(Accordion.AccordionHeadingSize));
            builder.AddAttribute(268, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenElement(269, "h2");
                header.AddAttribute(270, "class", "m-0 mt-4");
                header.AddAttribute(271, "id", "workflow-section");
                header.AddContent(272, Languages.Features.SettingsHierarchy.SettingsHierarchy.WorkflowDefaults);
                header.CloseElement();
            }));
            builder.AddAttribute(273, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(274, "div");
                content.AddAttribute(275, "class", "mb-5");
                content.OpenElement(276, "p");
                content.AddAttribute(277, "class", "block");
                content.AddContent(278, ActiveTenant.ShowSettlementsInsteadOfClaims
                    ? Languages.Features.SettingsHierarchy.SettingsHierarchy.SettlementWorkflowDescription
                    : Languages.Features.SettingsHierarchy.SettingsHierarchy.WorkflowDescription);
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(280, "fieldset");
                content.AddAttribute(281, "class", "eds-fieldset pl-0 mt-0");
                content.OpenElement(282, "div");
                content.AddAttribute(283, "class", "eds-grid-form eds-grid--size-65");
                content.OpenElement(284, "div");

                if (!IsTenantLevelSetting)
                {
                    content.OpenElement(285, "div");
                    content.AddAttribute(286, "class", "eds-form-group eds-checkbox-form-group");
                    content.OpenComponent<Checkbox>(287);
                    content.AddComponentParameter(288, "Label", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritSettings);
                    content.AddComponentParameter(289, "TooltipText", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritanceCheckboxTooltip);
                    content.AddComponentParameter(290, "Id", "workflow-inherit-checkbox");
                    content.AddComponentParameter(291, "Value", _inheritWorkflowSettings);
                    content.AddComponentParameter(292, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
                    {
                        // Toggling workflow inheritance re-derives the workflow, pre-approval and
                        // posting values together.
                        _inheritWorkflowSettings = value;
                        AttemptToSelectWorkflowFromSettings();
                    }));
                    content.AddComponentParameter(293, "ValueExpression", (Expression<Func<bool>>)(() => _inheritWorkflowSettings));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.OpenElement(294, "div");
                content.AddAttribute(295, "class", "eds-form-group eds-checkbox-form-group");
                content.OpenComponent<Checkbox>(296);
                content.AddComponentParameter(297, "Label", Languages.Features.SettingsHierarchy.SettingsHierarchy.PreApprovalRequired);
                content.AddComponentParameter(298, "Disabled", _inheritWorkflowSettings && !IsTenantLevelSetting);
                content.AddComponentParameter(299, "Id", "workflow-approval-required-checkbox");
                content.AddComponentParameter(300, "Value", _preApprovalRequired);
                content.AddComponentParameter(301, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _preApprovalRequired = value; }));
                content.AddComponentParameter(302, "ValueExpression", (Expression<Func<bool>>)(() => _preApprovalRequired));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(304, "div");
                content.AddAttribute(305, "class", "eds-form-group");
                content.OpenComponent<Select<Guid?>>(306);
                content.AddComponentParameter(307, "label", Languages.Features.SettingsHierarchy.SettingsHierarchy.ApprovalWorkflow);
                content.AddComponentParameter(308, "class", "eds-input");
                content.AddComponentParameter(309, "Name", "workflow-selection");
                // With pre-approval off, Guid.Empty is passed as the selected option while Value
                // still binds the stored workflow. The remembered workflow therefore shows again
                // when pre-approval is turned back on.
                content.AddComponentParameter(310, "SelectedOption", _preApprovalRequired ? _selectedWorkflow : Guid.Empty);
                // This is disabled while inheriting below tenant level, like the other fields.
                // _inheritWorkflowSettings is left as last loaded, since the
                // checkbox that changes it is not rendered at tenant level.
                content.AddComponentParameter(311, "Disable", !_preApprovalRequired || (_inheritWorkflowSettings && !IsTenantLevelSetting));
                content.AddComponentParameter(312, "Value", _selectedWorkflow);
                content.AddComponentParameter(313, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { _selectedWorkflow = value; }));
                content.AddComponentParameter(314, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedWorkflow));
                content.AddComponentParameter(315, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var workflow in _tenantDetails.WorkflowGroups)
                    {
                        options.OpenElement(316, "option");
                        options.AddAttribute(317, "class", "text-option");
                        options.AddAttribute(318, "value", workflow.Key);
                        options.AddContent(319, workflow.Value.Name);
                        options.CloseElement();
                    }
                }));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(321, "div");
                content.AddAttribute(322, "class", "my-5");
                content.OpenElement(323, "p");
                content.AddAttribute(324, "class", "block");
                // The allocation description is added as markup, so the resource strings may carry
                // HTML.
                content.AddMarkupContent(325, ActiveTenant.ShowSettlementsInsteadOfClaims
                    ? Languages.Features.SettingsHierarchy.SettingsHierarchy.SettlementAllocationDescription
                    : Languages.Features.SettingsHierarchy.SettingsHierarchy.ClaimAllocationDescription);
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(327, "fieldset");
                content.AddAttribute(328, "class", "eds-fieldset pl-0 mt-0");
                content.OpenElement(329, "div");
                content.AddAttribute(330, "class", "eds-grid-form eds-grid--size-65");
                content.OpenElement(331, "div");

                if (!IsTenantLevelSetting)
                {
                    content.OpenElement(332, "div");
                    content.AddAttribute(333, "class", "eds-form-group eds-checkbox-form-group");
                    content.OpenComponent<Checkbox>(334);
                    content.AddComponentParameter(335, "Label", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritSettings);
                    content.AddComponentParameter(336, "TooltipText", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritanceCheckboxTooltip);
                    content.AddComponentParameter(337, "Id", "posting-checkbox");
                    content.AddComponentParameter(338, "Value", _inheritRequiresPostingSettings);
                    // This checkbox only flips the flag. The posting value shown is not refilled
                    // until AttemptToSelectWorkflowFromSettings next runs, but the flag still
                    // decides whether PostingRequired is saved.
                    content.AddComponentParameter(339, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _inheritRequiresPostingSettings = value; }));
                    content.AddComponentParameter(340, "ValueExpression", (Expression<Func<bool>>)(() => _inheritRequiresPostingSettings));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.OpenElement(341, "div");
                content.AddAttribute(342, "class", "eds-form-group eds-checkbox-form-group");
                content.OpenComponent<Checkbox>(343);
                content.AddComponentParameter(344, "Label", Languages.Features.SettingsHierarchy.SettingsHierarchy.RequiresPosting);
                content.AddComponentParameter(345, "Disabled", _inheritRequiresPostingSettings && !IsTenantLevelSetting);
                content.AddComponentParameter(346, "Id", "requires-posting-checkbox");
                content.AddComponentParameter(347, "Value", _requiresPosting);
                content.AddComponentParameter(348, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _requiresPosting = value; }));
                content.AddComponentParameter(349, "ValueExpression", (Expression<Func<bool>>)(() => _requiresPosting));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderGranularitySection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Accordion>(350);
            builder.AddComponentParameter(351, "Open", true);
            builder.AddComponentParameter(352, "HeadingSize", default(Accordion.AccordionHeadingSize));
            builder.AddAttribute(353, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenElement(354, "h2");
                header.AddAttribute(355, "class", "m-0 mt-4");
                header.AddAttribute(356, "id", "granularity-section");
                header.AddContent(357, Languages.Features.SettingsHierarchy.SettingsHierarchy.ClaimGranularity);
                header.CloseElement();
            }));
            builder.AddAttribute(358, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(359, "fieldset");
                content.AddAttribute(360, "class", "eds-fieldset pl-0 mt-0");
                content.OpenElement(361, "div");
                content.AddAttribute(362, "class", "eds-grid-form eds-grid--size-65");
                content.OpenElement(363, "div");

                if (!IsTenantLevelSetting)
                {
                    content.OpenElement(364, "div");
                    content.AddAttribute(365, "class", "eds-form-group eds-checkbox-form-group");
                    content.OpenComponent<Checkbox>(366);
                    content.AddComponentParameter(367, "Label", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritSettings);
                    content.AddComponentParameter(368, "TooltipText", Languages.Features.SettingsHierarchy.SettingsHierarchy.InheritanceCheckboxTooltip);
                    content.AddComponentParameter(369, "Id", "granularity-inherit-checkbox");
                    content.AddComponentParameter(370, "Value", _inheritGranularitySettings);
                    content.AddComponentParameter(371, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
                    {
                        _inheritGranularitySettings = value;
                        // Toggling granularity inheritance refills both the level and the
                        // dimension from own or inherited values.
                        AttemptToSelectGranularityFromSettings();
                    }));
                    content.AddComponentParameter(372, "ValueExpression", (Expression<Func<bool>>)(() => _inheritGranularitySettings));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.OpenElement(373, "div");
                content.AddAttribute(374, "class", "eds-form-group");
                content.OpenComponent<Select<int>>(375);
                content.AddComponentParameter(376, "label", Languages.Features.SettingsHierarchy.SettingsHierarchy.GranularityLevel);
                content.AddComponentParameter(377, "class", "eds-input");
                content.AddComponentParameter(378, "Name", "granularityLevel");
                content.AddComponentParameter(379, "Disable", _inheritGranularitySettings && !IsTenantLevelSetting);
                content.AddComponentParameter(380, "SelectedOption", _selectedGranularityLevel);
                content.AddComponentParameter(381, "Value", _selectedGranularityLevel);
                content.AddComponentParameter(382, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _selectedGranularityLevel = value; }));
                content.AddComponentParameter(383, "ValueExpression", (Expression<Func<int>>)(() => _selectedGranularityLevel));
                content.AddAttribute(384, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var granularityLevel in _granularityLevels)
                    {
                        options.OpenElement(385, "option");
                        options.AddAttribute(386, "value", granularityLevel.Key);
                        options.AddContent(387, granularityLevel.Value.GetDisplayName());
                        options.CloseElement();
                    }
                }));
                content.CloseComponent();
                content.CloseElement();

                // The dimension select appears only for the Dimension level and only once
                // dimensions have loaded.
                if (UseDimensionGranularity(_selectedGranularityLevel) && _granularityDimensions != null)
                {
                    content.OpenElement(388, "div");
                    content.AddAttribute(389, "class", "eds-form-group");
                    content.OpenComponent<Select<string>>(390);
                    content.AddComponentParameter(391, "label", Languages.Features.SettingsHierarchy.SettingsHierarchy.DimensionGranualrity);
                    content.AddComponentParameter(392, "class", "eds-input");
                    content.AddComponentParameter(393, "Name", "dimensionGranularity");
                    content.AddComponentParameter(394, "Disable", _inheritGranularitySettings && !IsTenantLevelSetting);
                    content.AddComponentParameter(395, "SelectedOption", _selectedGranularityDimension);
                    content.AddComponentParameter(396, "Value", _selectedGranularityDimension);
                    content.AddComponentParameter(397, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _selectedGranularityDimension = value; }));
                    content.AddComponentParameter(398, "ValueExpression", (Expression<Func<string>>)(() => _selectedGranularityDimension));
                    content.AddAttribute(399, "ChildContent", (RenderFragment)(options =>
                    {
                        foreach (var dimension in _granularityDimensions)
                        {
                            options.OpenElement(400, "option");
                            options.AddAttribute(401, "value", dimension.Key);
                            options.AddContent(402, dimension.Value);
                            options.CloseElement();
                        }
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderControlRegion(RenderTreeBuilder builder)
        {
            builder.OpenElement(404, "div");
            builder.AddAttribute(405, "class", "flex eds-control-region py-4 px-8 justify-between");
            builder.OpenElement(406, "button");
            builder.AddAttribute(407, "class", "eds-button eds-button--prominent");
            // Disabled until a tenant is present and while a save is in flight. Type submit plus
            // the form attribute makes this button submit the EditForm, which then calls
            // SaveSettings.
            builder.AddAttribute(408, "disabled", SaveButtonDisabled);
            builder.AddAttribute(409, "form", EditSettingsFormId);
            builder.AddAttribute(410, "type", "submit");
            builder.AddContent(411, SaveMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // OneOff is removed from the frequency options, so the scheduling select never
            // offers it on this page and every save carries an explicit frequency or a custom
            // calendar.
            _frequencies.Remove(((int)GenerationFrequency.OneOff).ToString());
            // The three flag lookups start together, and the breadcrumbs are set before they are
            // awaited.
            var configurableErpColumnsEnabledTask =
                FeatureFlagService.IsEnabled(FeatureFlagNames.ConfigurableErpColumns);
            var enableAutoSchedulerTask = FeatureFlagService.IsEnabled(FeatureFlagNames.EnableAutoScheduler);
            var claimGranularityEnabledTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ClaimGranularity);
            BreadcrumbsState.SetCurrentPage(Languages.General.Breadcrumbs.SettingsHierarchy,
                Languages.General.Breadcrumbs.Config);
            // Awaited through WhenAll, so the .Result reads below take completed tasks and do not
            // block.
            await Task.WhenAll(configurableErpColumnsEnabledTask, enableAutoSchedulerTask, claimGranularityEnabledTask);
            _configurableErpColumnsFunctionalityEnabled = configurableErpColumnsEnabledTask.Result;
            _enableAutoScheduler = enableAutoSchedulerTask.Result;
            _claimGranularityEnabled = claimGranularityEnabledTask.Result;
        }

        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter change, such as a new route tenant or cascaded tenant. With
            // no tenant, _isLoading stays true and the page keeps its loading state.
            _isLoading = true;

            if (ActiveTenant is not null)
            {
                // Permissions come first. For a non-admin this requests navigation home, and the
                // loading below still continues.
                await GetPermissions();
                // Tenant details and calendars load concurrently, and both must finish before
                // GetSettings, because filling the tax, workflow, ERP and calendar fields looks
                // values up in them. Dimensions load only with the granularity flag, which
                // OnInitializedAsync has already set by this point in the Blazor lifecycle.
                await Task.WhenAll(GetTenantDetails(), GetCustomCalendars());
                if (_claimGranularityEnabled)
                {
                    await GetDimensionsForGranulirty();
                }
                await GetSettings();
                _isLoading = false;
            }
        }

        private async Task GetPermissions()
        {
            var result = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
            // Only PlatformAdmin and TenantAdmin may stay; every other user type is redirected.
            if (result.UserType is not (UserType.PlatformAdmin or UserType.TenantAdmin))
            {
                NavigateToHome();
            }
        }

        private void NavigateToHome()
        {
            NavManager.NavigateTo($"/{TenantIdentifier}");
        }

        private async Task OnAgreementTypeChange(string agreementType)
        {
            // An empty value means all agreement types. Enum.Parse accepts the numeric option
            // keys.
            _selectedAgreementType = string.IsNullOrEmpty(agreementType) ? null : (AgreementType)Enum.Parse(typeof(AgreementType), agreementType);
            // The sub-type is cleared because its options belonged to the previous agreement type.
            _selectedAgreementSubType = null;

            // Only ProgramLine and Promotion have sub-types. Other types, or no type, give an
            // empty list, which disables the sub-type select; missing tenant details also give an
            // empty list.
            _agreementSubTypeOptions = _selectedAgreementType switch
            {
                AgreementType.ProgramLine => _tenantDetails?.ProgramLineTypes ?? [],
                AgreementType.Promotion => _tenantDetails?.PromotionTypes ?? [],
                _ => []
            };

            await GetSettings();
        }

        private async Task OnAgreementSubTypeChange(string agreementSubTypeCosmosId)
        {
            // An empty value means all sub-types. Otherwise the id must parse as a Guid and match
            // exactly one option, or Guid.Parse or Single throws.
            _selectedAgreementSubType = string.IsNullOrEmpty(agreementSubTypeCosmosId)
                ? null
                : _agreementSubTypeOptions.Single(o => o.CosmosId == Guid.Parse(agreementSubTypeCosmosId));

            await GetSettings();
        }

        private void OnFrequencyTypeChange(string frequency)
        {
            if (frequency != null)
            {
                // Switching to the custom-calendar frequency preselects the first calendar in the
                // dictionary's enumeration order, or null when none exist. Any other frequency
                // clears the calendar, and a null argument leaves it as it was.
                _selectedCalendar = UseCustomCalendarInsteadOfFrequency(int.Parse(frequency)) ? GetDefaultCustomCalendar() : null;
            }

            // The message is recomputed in every case. For example, choosing a custom calendar
            // with no calendars loaded gives NoCustomCalendarsConfigured.
            _customCalendarValidationMessage = GetCustomCalendarValidationMessage();
        }

        private void OnCustomCalendarChange()
        {
            _customCalendarValidationMessage = GetCustomCalendarValidationMessage();
        }

        private async Task OnTradingPartnerChange(Guid partnerId)
        {
            _selectedTradingPartner = partnerId;
            await GetSettings();
        }

        private async Task OnTradingPartnerCleared()
        {
            _selectedTradingPartner = null;
            await GetSettings();
        }

        /// <summary>
        /// Called after tenant details load. It rebuilds _taxesToShow with the placeholder under
        /// _defaultTaxId first, then adds one entry per tenant tax, keyed by its key with its value
        /// passed as the rate. The Where filter skips any tenant tax whose key is already present,
        /// which guards the placeholder key. With no tenant tax list the method returns and leaves
        /// the map untouched.
        /// </summary>
        private void DetermineTaxesToShowAndDefault()
        {
            if (_tenantDetails?.TaxValues is null)
                return;

            _taxesToShow = new() { { _defaultTaxId, _defaultTax } };

            foreach (var taxForTenant in _tenantDetails.TaxValues.Where(taxValue => !_taxesToShow.ContainsKey(taxValue.Key)))
            {
                _taxesToShow.Add(taxForTenant.Key, new SelectedTax(taxForTenant.Key, taxForTenant.Value));
            }
        }

        /// <summary>
        /// Loads settings for the current scope. The selected sub-type is converted to the shared
        /// AgreementSubType built from its SubTypeId and ChannelId; a null partner, type or
        /// sub-type each mean all. On success the flags are mapped first, then each section refills
        /// its fields, since those steps read the new snapshot and flags. On failure a toast is
        /// raised and the fields stay as they were.
        /// </summary>
        private async Task GetSettings()
        {
            _loadingSettings = true;
            var backendSubType = _selectedAgreementSubType is not null
                ? new ClaimsManagement.Shared.Features.Shared.AgreementSubType(_selectedAgreementSubType.SubTypeId, _selectedAgreementSubType.ChannelId)
                : null;
            var request = new GetSettingsRequest(_selectedTradingPartner, _selectedAgreementType, backendSubType);
            var response = await Mediator.Send(request);

            if (response.IsSuccess && response.Payload is not null)
            {
                MapResultToVariables(response);
                HandleSchedulingInheritanceChange();
                AttemptToSelectTaxFromSettings();
                AttemptToSelectWorkflowFromSettings();
                AttemptToSelectGranularityFromSettings();
                GetColumnHeadersToShow();
            }
            else
            {
                ToastService.RaiseError(Languages.Features.SettingsHierarchy.SettingsHierarchy.UnableToRetrieveSettings);
            }
            _loadingSettings = false;
        }

        /// <summary>
        /// Each inherit flag is true when the scope has no own value for that section. Workflow
        /// inherits only when both Workflow and ApprovalType are missing, so a row with just an
        /// approval type counts as its own. _settings.Id follows the loaded row so the next save
        /// targets it. Example: a partner scope with no scheduling values but its own tax sets
        /// scheduling inherit to true and tax inherit to false.
        /// </summary>
        private void MapResultToVariables(Result<SettingsWithInheritedValues> result)
        {
            _settingsFromRequest = result.Payload;
            _inheritSchedulingSettings = result.Payload.SchedulingValues is null;
            _inheritTaxSettings = result.Payload.Tax is null;
            _inheritErpHeaderSettings = result.Payload.ErpOutputColumns is null;
            _inheritWorkflowSettings = !result.Payload.Workflow.HasValue && !result.Payload.ApprovalType.HasValue;
            _inheritRequiresPostingSettings = !result.Payload.RequiresPosting.HasValue;
            _inheritGranularitySettings = result.Payload.Granularity is null;
            _settings.Id = _settingsFromRequest.Id;
        }

        /// <summary>
        /// Stores the tenant details and derives the tax options from them. On failure
        /// _tenantDetails keeps any earlier value and an error toast is raised.
        /// </summary>
        private async Task GetTenantDetails()
        {
            var request = new GetTenantDetailsRequest();
            var response = await Mediator.Send(request);
            if (response.IsSuccess && response.Payload is not null)
            {
                _tenantDetails = response.Payload;
                DetermineTaxesToShowAndDefault();
            }
            else
            {
                ToastService.RaiseError(Languages.Features.SettingsHierarchy.SettingsHierarchy.UnableToRetrieveTenantDetails);
            }
        }

        /// <summary>
        /// Submit handler. It stops silently without a tenant and stops with a warning toast when
        /// validation fails. Otherwise it writes the selections into _settings, sends
        /// SaveSettingsRequest and, on success, patches the snapshot with the returned id.
        /// </summary>
        private async Task SaveSettings()
        {
            if (ActiveTenant == null)
            {
                return;
            }

            if (!SettingsCombinationIsValid())
            {
                return;
            }

            // Set before sending, so the button is disabled and shows the saving text while the
            // request runs.
            _isSaving = true;
            UpdateSettingsModelForSave();
            var result = await Mediator.Send(new SaveSettingsRequest(_settings));

            if (result.IsSuccess)
            {
                ToastService.RaiseSuccess(Languages.Features.SettingsHierarchy.SettingsHierarchy.SettingsSavedMessage);
                UpdateSettingsModelsFollowingSave(result);
            }
            else
            {
                ToastService.RaiseError(Languages.Features.SettingsHierarchy.SettingsHierarchy.SettingsFailedToSavedMessage);
            }

            _isSaving = false;
        }

        /// <summary>
        /// Copies the selections into _settings, using null to mean inherit below tenant level.
        /// Workflow is saved only when pre-approval is on and the section is not inherited;
        /// CustomCalendar is saved only for the custom-calendar frequency. Example: a partner scope
        /// that inherits scheduling with Monthly selected still ends with Frequency, GracePeriod,
        /// GroupingLevel and CustomCalendar all null after the block below.
        /// </summary>
        private void UpdateSettingsModelForSave()
        {
            _settings.Frequency = (GenerationFrequency)_selectedFrequency;
            _settings.GracePeriod = _selectedGracePeriod;
            _settings.GroupingLevel = (GroupingLevel)_selectedGroupingLevel;
            _settings.TradingPartnerId = _selectedTradingPartner;
            _settings.AgreementType = _selectedAgreementType;
            _settings.AgreementSubType = _selectedAgreementSubType;
            // GetValueOrDefault gives null when the selected key is not among the offered taxes.
            _settings.SelectedTax = _selectedTax != null ? _taxesToShow.GetValueOrDefault(_selectedTax) : null;
            _settings.ErpHeaderValues = _inheritErpHeaderSettings && !IsTenantLevelSetting ? null : _erpHeaderValues;
            _settings.Workflow = _preApprovalRequired && (!_inheritWorkflowSettings || IsTenantLevelSetting) ? _selectedWorkflow : null;
            _settings.PreApprovalRequired = _inheritWorkflowSettings && !IsTenantLevelSetting ? null : _preApprovalRequired;
            _settings.CustomCalendar = UseCustomCalendarInsteadOfFrequency(_selectedFrequency) ? _selectedCalendar : null;
            _settings.PostingRequired = _inheritRequiresPostingSettings && !IsTenantLevelSetting ? null : _requiresPosting;
            _settings.GranularityLevel = _inheritGranularitySettings && !IsTenantLevelSetting ? null : (GranularityLevel?)_selectedGranularityLevel;
            _settings.DimensionGranularity = _inheritGranularitySettings && !IsTenantLevelSetting ? null : _selectedGranularityDimension;

            // Applied after the per-field assignments, so inherited scheduling overrides them.
            if (_inheritSchedulingSettings && !IsTenantLevelSetting)
            {
                _settings.Frequency = null;
                _settings.GracePeriod = null;
                _settings.GroupingLevel = null;
                _settings.CustomCalendar = null;
            }

            // && binds tighter than ||, so the tax is nulled when inheriting below tenant level,
            // or at any level when the placeholder key is selected.
            if (_inheritTaxSettings && !IsTenantLevelSetting || _selectedTax == _defaultTaxId)
            {
                _settings.SelectedTax = null;
            }
        }

        /// <summary>
        /// Called only from HandleSchedulingInheritanceChange, which runs after each load and on
        /// the scheduling checkbox.
        /// </summary>
        private void DetermineGroupingLevelsToShow()
        {
            // Starts from the full enum on each call, so removals made for an earlier scope do not
            // carry over. Nothing is removed while inheriting, so the inherited grouping level
            // stays available and can pass SettingsCombinationIsValid. Example: Promotion with a
            // chosen sub-type, not inheriting, removes AgreementType, AgreementSubType and
            // TradingProgram.
            _groupingLevels = GetAsDictionary<GroupingLevel>();

            // Agreement type grouping is offered only at the level that has no agreement type.
            if (_selectedAgreementType is not null && !_inheritSchedulingSettings)
            {
                _groupingLevels.Remove(((int)GroupingLevel.AgreementType).ToString());
            }

            // Agreement sub-type grouping is dropped once a specific sub-type is chosen.
            if (_selectedAgreementSubType is not null && !_inheritSchedulingSettings)
            {
                _groupingLevels.Remove(((int)GroupingLevel.AgreementSubType).ToString());
            }

            // TradingProgram is kept only for ProgramLine. This includes the case with no agreement
            // type, where null is not equal to ProgramLine, so tenant-level and partner-only rows
            // lose it too.
            if (_selectedAgreementType != AgreementType.ProgramLine && !_inheritSchedulingSettings)
            {
                _groupingLevels.Remove(((int)GroupingLevel.TradingProgram).ToString());
            }
        }

        /// <summary>
        /// Refills the scheduling fields from the snapshot. Grace period, frequency and calendar
        /// take the inherited values when inheriting or when the scope has no own scheduling
        /// values. The method does nothing before the first load.
        /// </summary>
        private void HandleSchedulingInheritanceChange()
        {
            if (_settingsFromRequest == null)
            {
                return;
            }

            DetermineGroupingLevelsToShow();

            _selectedGracePeriod = _inheritSchedulingSettings || _settingsFromRequest.SchedulingValues is null
                ? _settingsFromRequest.SchedulingValuesToInherit.GracePeriod
                : _settingsFromRequest.SchedulingValues.GracePeriod;
            _selectedFrequency = (int)(_inheritSchedulingSettings || _settingsFromRequest.SchedulingValues is null
                ? _settingsFromRequest.SchedulingValuesToInherit.Frequency
                : _settingsFromRequest.SchedulingValues.Frequency);
            // Grouping level is handled differently from the other three fields. When not
            // inheriting and the scope has no own scheduling values, it becomes 0 instead of the
            // inherited level, and a null inherited level also gives 0.
            _selectedGroupingLevel = (int?)(_inheritSchedulingSettings
                ? _settingsFromRequest.SchedulingValuesToInherit.GroupingLevel
                : _settingsFromRequest.SchedulingValues?.GroupingLevel) ?? 0;
            _selectedCalendar = _inheritSchedulingSettings || _settingsFromRequest.SchedulingValues is null
                ? _settingsFromRequest.SchedulingValuesToInherit.ClaimCalendar
                : _settingsFromRequest.SchedulingValues.ClaimCalendar ?? null;

            // The message is refreshed because the frequency or calendar may have changed. For
            // example, an inherited calendar id that is missing from the loaded calendars gives
            // CustomCalendarNotFoundInherited.
            _customCalendarValidationMessage = GetCustomCalendarValidationMessage();
        }

        /// <summary>
        /// Selects the tax code to show: the scope's own tax, unless it is inheriting or has none,
        /// in which case the inherited tax. A code that is not among the tenant's taxes, or no tax
        /// at all, falls back to the placeholder key. The method skips before the first load or
        /// when no taxes are offered.
        /// </summary>
        private void AttemptToSelectTaxFromSettings()
        {
            if (_settingsFromRequest == null || !_taxesToShow.Any())
            {
                return;
            }

            var taxToDefaultTo =
                _inheritTaxSettings || _settingsFromRequest.Tax is null
                    ? _settingsFromRequest.TaxToInherit
                    : _settingsFromRequest.Tax;
            _selectedTax = taxToDefaultTo is not null && _taxesToShow.ContainsKey(taxToDefaultTo.Code)
                ? taxToDefaultTo.Code
                : _defaultTaxId;
        }

        /// <summary>
        /// Sets the workflow, pre-approval and posting fields together. Each one uses the scope's
        /// own value when not inheriting and the value exists, and otherwise the inherited value,
        /// with a missing inherited flag counting as false. A workflow id not found in the tenant's
        /// groups falls back to _defaultWorkflowId. When the tenant has no workflow groups, the
        /// method returns and leaves all three fields unchanged.
        /// </summary>
        private void AttemptToSelectWorkflowFromSettings()
        {
            if (_settingsFromRequest == null || _tenantDetails == null || !TenantHasWorkflowConfigured)
            {
                return;
            }

            var workflowToDefaultTo = !_inheritWorkflowSettings && _settingsFromRequest.Workflow.HasValue
                ? _settingsFromRequest.Workflow
                : _settingsFromRequest.WorkflowToInherit;
            _preApprovalRequired = !_inheritWorkflowSettings && _settingsFromRequest.ApprovalType.HasValue
                ? _settingsFromRequest.ApprovalType.Value
                : _settingsFromRequest.ApprovalTypeToInherit.HasValue && _settingsFromRequest.ApprovalTypeToInherit.Value;
            // Posting follows its own inherit flag, not the workflow flag.
            _requiresPosting = !_inheritRequiresPostingSettings && _settingsFromRequest.RequiresPosting.HasValue
                ? _settingsFromRequest.RequiresPosting.Value
                : _settingsFromRequest.RequiresPostingToInherit.HasValue && _settingsFromRequest.RequiresPostingToInherit.Value;

            _selectedWorkflow = workflowToDefaultTo.HasValue && _tenantDetails.WorkflowGroups.ContainsKey(workflowToDefaultTo.Value)
                ? workflowToDefaultTo
                : _defaultWorkflowId;
        }

        /// <summary>
        /// Picks the granularity level and dimension from own or inherited values, using the same
        /// rule as the other sections. The dimension is kept only if the loaded dimension list
        /// contains it; otherwise it falls back to _defaultDimensionId, which is also what happens
        /// while dimensions are unloaded.
        /// </summary>
        private void AttemptToSelectGranularityFromSettings()
        {
            if (_settingsFromRequest == null)
            {
                return;
            }

            var defaultGranularityLevel = _inheritGranularitySettings || _settingsFromRequest.Granularity is null
                ? _settingsFromRequest.GranularityToInherit.GranularityLevel
                : _settingsFromRequest.Granularity.GranularityLevel;
            var defaultDimensionValue = _inheritGranularitySettings || _settingsFromRequest.Granularity is null
                ? _settingsFromRequest.GranularityToInherit.DimensionGranularity
                : _settingsFromRequest.Granularity.DimensionGranularity;

            _selectedGranularityLevel = (int)defaultGranularityLevel;
            _selectedGranularityDimension = defaultDimensionValue != null && _granularityDimensions != null && _granularityDimensions.ContainsKey(defaultDimensionValue)
                ? defaultDimensionValue
                : _defaultDimensionId;
        }

        /// <summary>
        /// Builds a fresh map with exactly one entry per tenant ERP column, in tenant order. Values
        /// come from the scope's own columns unless it is inheriting or has none, and otherwise
        /// from the inherited columns. Missing values become empty strings, and columns the tenant
        /// does not define are dropped. Example: tenant columns A and B with own values {A: x, C:
        /// y} yield {A: x, B: empty}. Edits go to this new map, not the snapshot's.
        /// </summary>
        private void GetColumnHeadersToShow()
        {
            var headersToShow = new Dictionary<string, string>();

            if (_tenantDetails?.AdditionalErpOutputColumns == null
                || !_tenantDetails.AdditionalErpOutputColumns.Any()
                || _settingsFromRequest == null)
            {
                // With no tenant columns or no snapshot, the map is emptied, which renders no
                // inputs.
                _erpHeaderValues = headersToShow;
                return;
            }

            var columnHeaderValues = _inheritErpHeaderSettings || _settingsFromRequest.ErpOutputColumns == null
                ? _settingsFromRequest.ErpOutputColumnsToInherit : _settingsFromRequest.ErpOutputColumns;
                
            if (columnHeaderValues == null)
            {
                columnHeaderValues = new Dictionary<string, string>();
            }

            foreach (var columnHeader in _tenantDetails.AdditionalErpOutputColumns)
            {
                columnHeaderValues.TryGetValue(columnHeader, out var value);

                headersToShow.Add(columnHeader, value ?? string.Empty);
            }

            _erpHeaderValues = headersToShow;
        }

        /// <summary>
        /// Rebuilds the snapshot after a save with the returned id. Scheduling and tax come from
        /// what was just saved; every other section is copied from the previous snapshot.
        /// Scheduling is non-null only when Frequency, GracePeriod and GroupingLevel are all set,
        /// so a save that inherits scheduling leaves it null and later refills use the inherited
        /// values.
        /// </summary>
        private void UpdateSettingsModelsFollowingSave(Result<Guid> result)
        {
            var schedulingValuesModel = _settings is
            { Frequency: not null, GracePeriod: not null, GroupingLevel: not null }
                ? new SchedulingValues(
                    _settings.Frequency.Value,
                    _settings.GracePeriod.Value,
                    _settings.GroupingLevel.Value,
                    _settings.CustomCalendar)
                : null;

            // The tax is looked up by the selected key. It is null when nothing is selected or the
            // key is not offered.
            var taxModel = _selectedTax != null && _taxesToShow.TryGetValue(_selectedTax, out var tax) ? tax : null;

            _settingsFromRequest = new SettingsWithInheritedValues(
                result.Payload,
                schedulingValuesModel,
                _settingsFromRequest!.SchedulingValuesToInherit,
                taxModel,
                _settingsFromRequest.TaxToInherit,
                _settingsFromRequest.ErpOutputColumns,
                _settingsFromRequest.ErpOutputColumnsToInherit,
                _settingsFromRequest.Workflow,
                _settingsFromRequest.WorkflowToInherit,
                _settingsFromRequest.ApprovalType,
                _settingsFromRequest.ApprovalTypeToInherit,
                _settingsFromRequest.RequiresPosting,
                _settingsFromRequest.RequiresPostingToInherit,
                _settingsFromRequest.Granularity,
                _settingsFromRequest.GranularityToInherit);
            // Keeps the form's Id in step with the saved row, so a repeat save targets the same
            // row.
            _settings.Id = result.Payload;
        }

        /// <summary>
        /// Ignores null values and the case with no columns. Text longer than 100 characters after
        /// trimming raises a warning toast, and the trimmed text is then stored under the column
        /// key.
        /// </summary>
        private void HandleErpColumnValueChange(ChangeEventArgs e, string columnHeaderKey)
        {
            if (e.Value?.ToString() == null || !_erpHeaderValues.Any())
            {
                return;
            }

            if (e.Value.ToString().Trim().Length > 100)
            {
                ToastService.RaiseWarning(Languages.Features.SettingsHierarchy.SettingsHierarchy.HeaderValueMustBeShorterThan100);
            }

            _erpHeaderValues[columnHeaderKey] = e.Value.ToString().Trim();
        }

        /// <summary>
        /// On failure _customCalendars stays null. That hides the calendar select and makes any
        /// custom-calendar selection fail validation.
        /// </summary>
        private async Task GetCustomCalendars()
        {
            var request = new GetCustomCalendarsRequest();
            var response = await Mediator.Send(request);
            if (response.IsSuccess && response.Payload is not null)
            {
                _customCalendars = response.Payload;
            }
            else
            {
                ToastService.RaiseError(Languages.Features.SettingsHierarchy.SettingsHierarchy.UnableToRetrieveCustomCalendars);
            }
        }

        /// <summary>
        /// On failure _granularityDimensions stays null, which hides the dimension select and
        /// forces the dimension fallback.
        /// </summary>
        private async Task GetDimensionsForGranulirty()
        {
            var request = new GetDimensionsForGranularityRequest();
            var response = await Mediator.Send(request);
            if (response.IsSuccess && response.Payload is not null)
            {
                _granularityDimensions = response.Payload;
            }
            else
            {
                ToastService.RaiseError(Languages.Features.SettingsHierarchy.SettingsHierarchy.UnableToRetrieveDimensions);
            }
        }

        /// <summary>
        /// Returns a message only for the custom-calendar frequency. It gives
        /// NoCustomCalendarsConfigured when no calendar is selected and none are loaded, and a
        /// not-found message when the selected id is not among the loaded calendars, worded by the
        /// scheduling inherit flag. Otherwise it returns null, including when nothing is selected
        /// but calendars exist.
        /// </summary>
        private string GetCustomCalendarValidationMessage()
        {
            if (UseCustomCalendarInsteadOfFrequency(_selectedFrequency))
            {
                if (_selectedCalendar == null)
                {
                    if (_customCalendars == null || _customCalendars.Count == 0)
                    {
                        return Languages.Features.SettingsHierarchy.SettingsHierarchy.NoCustomCalendarsConfigured;
                    }
                }

                if (_selectedCalendar != null)
                {
                    if (_customCalendars == null || _customCalendars.Count == 0 || !_customCalendars.ContainsKey(_selectedCalendar.Value))
                    {
                        return _inheritSchedulingSettings
                            ? Languages.Features.SettingsHierarchy.SettingsHierarchy.CustomCalendarNotFoundInherited
                            : Languages.Features.SettingsHierarchy.SettingsHierarchy.CustomCalendarNotFoundDirectSelection;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure with a warning toast. The grace
        /// period must be 1 to 31 inclusive, so 0 and 32 fail while 1 and 31 pass. The
        /// custom-calendar frequency requires a loaded calendar to be selected.
        /// </summary>
        private bool SettingsCombinationIsValid()
        {
            if (_selectedGracePeriod is > 31 or < 1)
            {
                ToastService.RaiseWarning(Languages.General.General.GracePeriodOutOfRange);
                return false;
            }
            if (UseCustomCalendarInsteadOfFrequency(_selectedFrequency) && InvalidCustomCalendarSelection())
            {
                ToastService.RaiseWarning(Languages.Features.SettingsHierarchy.SettingsHierarchy.NoCustomCalendarSelected);
                return false;
            }
            // This checks against the list currently offered, so a grouping level valid at one
            // scope but removed for the current selection blocks the save. For example,
            // TradingProgram is rejected once the agreement type is Promotion.
            if (!_groupingLevels.ContainsValue((GroupingLevel)_selectedGroupingLevel))
            {
                ToastService.RaiseWarning(Languages.Features.SettingsHierarchy.SettingsHierarchy.InvalidGroupingLevelSelected);
                return false;
            }

            return true;
        }

        private bool UseDimensionGranularity(int granularityLevel)
        {
            return granularityLevel == (int)GranularityLevel.Dimension;
        }

        /// <summary>
        /// Frequency is held as an int so the select can bind to it; this compares it with the
        /// custom-calendar member.
        /// </summary>
        private bool UseCustomCalendarInsteadOfFrequency(int frequency)
        {
            return frequency == (int)GenerationFrequency.UseCustomCalendar;
        }

        /// <summary>
        /// The Count check means FirstOrDefault never yields the default pair here.
        /// </summary>
        private Guid? GetDefaultCustomCalendar()
        {
            return _customCalendars != null && _customCalendars.Count > 0 ? _customCalendars.FirstOrDefault().Key : null;
        }

        /// <summary>
        /// True when calendars are not loaded, nothing is selected, or the selected id is not a
        /// loaded key. Saving is blocked on it only for the custom-calendar frequency.
        /// </summary>
        private bool InvalidCustomCalendarSelection()
        {
            return _customCalendars == null || _selectedCalendar == null
                || !_customCalendars.Any(o => o.Key == _selectedCalendar);
        }
    }
}
