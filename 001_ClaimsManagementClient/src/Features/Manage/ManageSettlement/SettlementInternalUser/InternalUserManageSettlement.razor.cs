/*
 * Renders the settlement page by building its render tree by hand and carries out the page's write
 * actions through mediator requests. The parent supplies the settlement as a parameter.
 * OnParametersSet maps it into a local model, the workflow bar state, the activity list and the
 * current step's approvers. Each action ends by invoking the GetSettlement callback, so the parent
 * reloads and passes a fresh settlement back through that same path. Editing works on a separate
 * SettlementToSave copy, and one _isSaving flag keeps requests from being sent twice. The confirm
 * modals are opened through component references captured while rendering.
 */
using System.Linq.Expressions;
using Blazored.FluentValidation;
using ClaimsManagement.Client.Features.Manage.Shared;
using ClaimsManagement.Client.Features.Manage.Shared.Activity;
using ClaimsManagement.Client.Features.Manage.Shared.Subscribe;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Info;
using Enable.Design.Workflow;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WorkflowStep = Enable.Design.Workflow.WorkflowStep;
using SettlementDetails = ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementDetails;
using SharedResources = ClaimsManagement.Languages.General.Shared;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementInternalUser;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

/// <summary>
/// The settlement page for internal users (admins and users with settlements permissions): besides
/// what collaborators see, it edits the name and the agreements, runs the workflow (approve, query,
/// resolve a query, lead collaborators), and posts, settles or deletes the settlement. Write
/// actions need the Write permission on the settlement and a settlement that is not deleted.
/// </summary>
[Authorize]
public partial class InternalUserManageSettlement : ComponentBase
{
    /// <summary>
    /// Shared by the EditForm's id and the save button's form attribute; the two must match,
    /// because the button sits outside the form in the control region and submits it only through
    /// that HTML form attribute.
    /// </summary>
    private const string EditSettlementFormId = "editSettlementForm";

    /// <summary>
    /// Starts as an empty model and is replaced on every parameter set by HandleSuccessfulResult;
    /// rendering is held back by _settlementExists until that first mapping, so the empty model is
    /// never drawn.
    /// </summary>
    private ClaimOrSettlementModel _settlement = new ClaimOrSettlementModel();
    private bool IsDeletedSettlement => _settlement.DeletedOn != null;

    #region Inject Services

    /// <summary>
    /// Every view and request uses this tenant's id, identifier, currency and display setting;
    /// OnParametersSet does nothing while it is null.
    /// </summary>
    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; } = default!;

    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    /// <summary>
    /// Mapped into _settlement on every parameter set; a null value sends the user back to the
    /// listing instead.
    /// </summary>
    [Parameter] public MappedClaimOrSettlement Settlement { get; set; } = default!;

    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = default!;
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private IMediator Mediator { get; set; } = default!;
    [Inject] private EnableToastService ToastService { get; set; } = default!;
    /// <summary>
    /// Invoked after every successful write and after a sent query, so the parent fetches the
    /// settlement again and its new value comes back through Settlement and OnParametersSet.
    /// </summary>
    [Parameter] public EventCallback GetSettlement { get; set; }

    #endregion

    /// <summary>
    /// True shows the activity log and false shows the comments; both are rendered either way and
    /// only one is hidden.
    /// </summary>
    private bool _activityLogVisible = true;
    private TenantDetails? _tenantDetails;
    /// <summary>
    /// Set only by HandleSuccessfulResult; until then BuildRenderTree emits nothing.
    /// </summary>
    private bool _settlementExists;
    private ActivityData[] _activityData = [];
    /// <summary>
    /// Compared with user ids in _approvalWorkflowStepApprovers to decide whether the Approve
    /// button shows.
    /// </summary>
    private Guid _userId;
    /// <summary>
    /// Null when the workflow has no current step, which hides the Approve button.
    /// </summary>
    private WorkflowUser[]? _approvalWorkflowStepApprovers;
    /// <summary>
    /// Passed to the Comments component so it knows a comment is being written as a query; toggled
    /// by QuerySettlement and reset by AfterQuery.
    /// </summary>
    private bool _isQuerying;
    private bool _isEditing;
    /// <summary>
    /// Raised for the whole of any request; it disables the save button and the modals' CanSave,
    /// and every request method returns early while it is set.
    /// </summary>
    private bool _isSaving;
    /// <summary>
    /// Set from the server's duplicate-name check and cleared on starting or cancelling an edit;
    /// while true the form shows the name-exists message.
    /// </summary>
    private bool _settlementNameExists;
    private bool _showApprovePanel;
    private bool _showCollaboratorsPanel;
    /// <summary>
    /// Makes the breadcrumb be set once per component instance; later parameter sets with a new
    /// name leave it as it was.
    /// </summary>
    private bool _menuCrumbSet;
    private bool _enableSubscribeFunctionality;
    private bool _enableConfigurableErpColumnsFunctionality;
    /// <summary>
    /// Holds the tenant id seen on the first parameter set; a different id later sends the user to
    /// the listing.
    /// </summary>
    private Guid? _cachedTenantKey;

    /// <summary>
    /// The edit copy; replaced by StartEditing each time editing begins, so a cancelled edit never
    /// carries into the next one.
    /// </summary>
    private SettlementToSave _settlementToSave = new SettlementToSave();
    private EditContext? _editContext;

    /// <summary>
    /// Captured only while the settlement is Queried, since the modal is rendered only then; it is
    /// null in every other status.
    /// </summary>
    private ResolveWorkflowQueryModal? _resolveWorkflowQueryModal;
    /// <summary>
    /// Always rendered by BuildPanels and captured during that render, so it is set before any
    /// button that opens it can be clicked.
    /// </summary>
    private ConfirmActionModal _confirmActionModal = null!;
    private ConfirmRemoveAgreementModal _confirmRemoveAgreementModal = null!;
    private string _confirmActionHeading = string.Empty;
    private string _confirmActionDescription = string.Empty;
    /// <summary>
    /// The action the shared confirm modal runs on confirm; delete, post and settle each store
    /// theirs here before opening the modal.
    /// </summary>
    private Func<Task>? _confirmAction;

    /// <summary>
    /// Starts with no steps and keeps its last value if a later settlement has no workflow.
    /// </summary>
    private WorkflowProgressBar.WorkflowState _workflowState = new([]);

    /// <summary>
    /// Write actions (edit, delete, lead collaborators, resolve, post, settle) and the agreement
    /// details need Write on the settlement; a deleted settlement is read only.
    /// </summary>
    private bool CanEdit => Settlement.UserPermissionType == PermissionType.Write && !IsDeletedSettlement;

    /// <summary>
    /// Lead collaborators only matter to a workflow that has a collaborator step and has not
    /// finished yet.
    /// </summary>
    private bool CanConfigureCollaborators => _settlement.Status is ClaimStatus.Draft or ClaimStatus.Open or ClaimStatus.Queried or ClaimStatus.OnHold
        && (_settlement.Workflow?.Steps?.Any(s => s.IsCollaboratorStep) ?? false);

    /// <summary>
    /// The names of the agreements the settlement had when editing started and the edit has taken
    /// off.
    /// </summary>
    private ICollection<string> RemovedAgreementNames => _settlement.Agreements
        .Where(a => _settlementToSave.Agreements.All(kept => kept.Id != a.Id))
        .Select(a => a.Name)
        .ToList();

    /// <summary>
    /// Blazor sequence numbers are fixed per code position so the renderer can match frames between
    /// renders; helper methods take a base number and use the ones after it, so the ranges here
    /// leave gaps for them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page stays empty until HandleSuccessfulResult has mapped a settlement.
        if (!_settlementExists)
        {
            return;
        }

        var isQueried = _settlement.Status == ClaimStatus.Queried;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col h-[calc(100%-4rem)] p-8");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex justify-between items-center");
        builder.OpenElement(4, "h1");
        builder.AddContent(5, ManageClaim.SettlementHeader);
        builder.CloseElement();
        // Subscribing is hidden on a deleted settlement even when the feature flag is on.
        if (_enableSubscribeFunctionality && !IsDeletedSettlement)
        {
            builder.OpenComponent<SubscribeButton>(6);
            builder.AddComponentParameter(7, "ClaimOrSettlement", _settlement);
            builder.AddComponentParameter(8, "IsSettlementsMode", true);
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (IsDeletedSettlement)
        {
            // Takes sequences 9 through 14, so the queried banner starts at 15 and uses 15 through
            // 20, and the content row continues at 21.
            BuildBanner(builder, 9, SharedResources.SettlementDeleted);
        }

        if (isQueried)
        {
            BuildBanner(builder, 15, GetQueriedMessage());
        }

        // With a banner above them, an extra 4rem is subtracted so the two columns still fit
        // above the control region.
        var contentHeight = isQueried
            ? "h-[calc(100%-calc(var(--eds-font-line-height-xxl)*1rem)-4rem)]"
            : "h-[calc(100%-calc(var(--eds-font-line-height-xxl)*1rem))]";

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "flex flex-row " + contentHeight);

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "flex-1 w-1/2 pr-8 border-r border-steel-20 overflow-y-scroll");
        // Editing swaps the read-only name heading for the name form; the details column below
        // stays in both modes.
        if (_isEditing)
        {
            BuildNameForm(builder);
        }
        else
        {
            builder.OpenElement(25, "h3");
            builder.AddAttribute(26, "id", "name");
            builder.AddAttribute(27, "class", "inline-block max-w-3xl overflow-hidden text-ellipsis fs-exclude");
            builder.AddContent(28, _settlement.Name);
            builder.CloseElement();
        }

        builder.OpenComponent<SettlementDetails>(29);
        builder.AddComponentParameter(30, "SettlementModel", _settlement);
        builder.AddComponentParameter(31, "IsDeletedSettlement", IsDeletedSettlement);
        builder.AddComponentParameter(32, "EnableConfigurableErpColumnsFunctionality", _enableConfigurableErpColumnsFunctionality);
        builder.AddComponentParameter(33, "TenantDetails", _tenantDetails);
        // Agreement details are editable under the same rule as the other write actions: Write
        // permission and not deleted.
        builder.AddComponentParameter(34, "IsAgreementDetailsEditable", CanEdit);
        builder.AddComponentParameter(35, "ShowSettlementsInsteadOfClaims", ActiveTenant.ShowSettlementsInsteadOfClaims);
        builder.AddComponentParameter(36, "TenantCurrency", ActiveTenant.DefaultCurrency);
        builder.AddComponentParameter(37, "IsEditingSettlement", _isEditing);
        // While editing, the agreements shown are the edited set, not the settlement's own.
        builder.AddComponentParameter(38, "SettlementAgreements", _isEditing ? _settlementToSave.Agreements : null);
        // Removals and additions from the details component change only the edit copy's agreement
        // set, never the shown settlement.
        builder.AddComponentParameter(39, "SettlementAgreementIdToRemove", EventCallback.Factory.Create<string>(this, RemoveAgreement));
        builder.AddComponentParameter(40, "AddAgreementsToSettlementToSave", EventCallback.Factory.Create<ICollection<Agreement>>(this, AddAgreements));
        builder.AddComponentParameter(41, "UserPermissionType", Settlement.UserPermissionType);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "flex-1 w-1/2 pl-8");

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "flex flex-row justify-between");
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "flex");

        builder.OpenElement(48, "label");
        builder.AddAttribute(49, "class", "mt-2");
        builder.AddContent(50, ManageClaim.Show);
        builder.AddContent(51, ":");
        builder.CloseElement();

        builder.OpenElement(52, "button");
        // The two buttons carry opposite prominent classes, so exactly one looks selected at any
        // time.
        builder.AddAttribute(53, "class", "ml-4 mb-6 eds-button eds-button--square " + (_activityLogVisible ? "eds-button--prominent" : ""));
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowActivityLog));
        builder.AddContent(55, ManageClaim.Log);
        builder.CloseElement();

        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "id", "comments");
        builder.AddAttribute(58, "class", "mb-6 ml-4 eds-button eds-button--square " + (_activityLogVisible ? "" : "eds-button--prominent"));
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowComments));
        builder.AddContent(60, ManageClaim.Comments);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // Both panels are always rendered and only hidden with CSS, so switching keeps each
        // component's state, including a comment being written.
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "inline fs-exclude " + (_activityLogVisible ? "" : "hidden"));
        builder.OpenComponent<Shared.Activity.ActivityTile>(63);
        builder.AddComponentParameter(64, "ActivityData", _activityData);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "inline fs-exclude " + (_activityLogVisible ? "hidden" : ""));
        builder.OpenComponent<ClaimsManagement.Client.Features.Manage.Shared.Comments.Comments>(67);
        builder.AddComponentParameter(68, "CommentsData", _settlement.Comments);
        builder.AddComponentParameter(69, "ClaimOrSettlementId", (Guid?)_settlement.Id);
        builder.AddComponentParameter(70, "ClaimOrSettlementName", _settlement.Name);
        builder.AddComponentParameter(71, "IsQuerying", _isQuerying);
        // After the Comments component sends a query, AfterQuery leaves query mode and reloads the
        // settlement.
        builder.AddComponentParameter(72, "AfterQuery", EventCallback.Factory.Create(this, AfterQuery));
        builder.CloseComponent();
        builder.CloseElement();

        // These three closes end the right column, the two-column row and the page's outer div, in
        // that order; the control region below sits outside them.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "flex eds-control-region py-4 px-8 w-full justify-between");
        builder.OpenComponent<WorkflowProgressBar>(75);
        builder.AddComponentParameter(76, "Workflow", _workflowState);
        builder.CloseComponent();

        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "space-x-4");
        // While editing, only Cancel and Save show; every other action waits until editing ends.
        if (_isEditing)
        {
            // Uses sequences 100 through 106, which is why the hand-built Save button starts at
            // 110.
            BuildButton(builder, 100, "cancel-edit-button", General.Cancel, false, CancelEditing);

            // A submit button rather than BuildButton, so clicking it makes the EditForm validate
            // and call SaveSettlement only when the model is valid.
            builder.OpenElement(110, "button");
            builder.AddAttribute(111, "class", "eds-button eds-button--prominent");
            builder.AddAttribute(112, "type", "submit");
            builder.AddAttribute(113, "form", EditSettlementFormId);
            builder.AddAttribute(114, "id", "save-settlement-button");
            builder.AddAttribute(115, "disabled", _isSaving);
            builder.AddAttribute(116, "aria-label", General.Save);
            builder.AddContent(117, General.Save);
            builder.CloseElement();
        }
        else
        {
            // Each button below takes its base sequence and the next six, so the bases step by ten
            // to keep the ranges apart.
            if (CanEdit)
            {
                BuildButton(builder, 120, "delete-settlement-button", General.Delete, false, OpenDeleteModal);
                BuildButton(builder, 130, "edit-settlement-button", ManageClaim.Edit, false, StartEditing);
                if (CanConfigureCollaborators)
                {
                    BuildButton(builder, 140, "configure-collaborators-button", ManageClaim.ConfigureCollaborators, false, OpenCollaboratorsPanel);
                }

                if (isQueried)
                {
                    BuildButton(builder, 150, "resolve-query-button", ManageClaim.ResolveQuery, true, OpenResolveQueryModal);
                }

                // Post is offered only in ReadyToPost; settle only in Closed, Posted or
                // ReadyToAllocate, so the two never show together.
                if (_settlement.Status == ClaimStatus.ReadyToPost)
                {
                    BuildButton(builder, 160, "post-settlement-button", ManageClaim.ConfirmMarkingAsPostedSettlement, true, OpenPostModal);
                }

                if (_settlement.Status is ClaimStatus.Closed or ClaimStatus.Posted or ClaimStatus.ReadyToAllocate)
                {
                    BuildButton(builder, 170, "settle-settlement-button", ManageClaim.ConfirmMarkingAsSettledSettlement, true, OpenSettleModal);
                }
            }

            // Approve and Query are judged apart from CanEdit: they depend on the user being an
            // approver of the current step, not on Write permission.
            if (ShowApproveButton())
            {
                if (_settlement.Status == ClaimStatus.Open)
                {
                    // The same button starts and cancels query mode, so its label follows
                    // _isQuerying.
                    BuildButton(builder, 180, "query-settlement-button", _isQuerying ? General.CancelQuery : General.Query, false, QuerySettlement);
                }

                BuildButton(builder, 190, "approve-settlement-button", General.Approve, true, OpenApprovePanel);
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // Panels and modals are emitted after the control region, and their sequences start at
        // 300.
        BuildPanels(builder);
    }

    /// <summary>
    /// A warning banner that takes its sequence number and the next five; callers must leave six
    /// numbers free for it.
    /// </summary>
    private static void BuildBanner(RenderTreeBuilder builder, int sequence, string message)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "pb-3");
        builder.OpenComponent<InfoMessage>(sequence + 2);
        builder.AddComponentParameter(sequence + 3, "Display", InfoMessage.DisplayType.Banner);
        builder.AddComponentParameter(sequence + 4, "Status", InfoMessage.StatusType.Warning);
        builder.AddComponentParameter(sequence + 5, "Message", message);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// One control-region button; it takes its sequence number and the next six.
    /// </summary>
    private void BuildButton(RenderTreeBuilder builder, int sequence, string id, string label, bool prominent, Action onClick)
    {
        builder.OpenElement(sequence, "button");
        // The prominent flag only changes styling; the type attribute is button so these never
        // submit the edit form.
        builder.AddAttribute(sequence + 1, "class", prominent ? "eds-button eds-button--prominent" : "eds-button");
        builder.AddAttribute(sequence + 2, "type", "button");
        builder.AddAttribute(sequence + 3, "id", id);
        builder.AddAttribute(sequence + 4, "aria-label", label);
        builder.AddAttribute(sequence + 5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(sequence + 6, label);
        builder.CloseElement();
    }

    /// <summary>
    /// Sequences 200 to 227 are used here, apart from the 100s of the buttons and the 300s of the
    /// panels.
    /// </summary>
    private void BuildNameForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(200);
        builder.AddComponentParameter(201, "id", EditSettlementFormId);
        builder.AddComponentParameter(202, "EditContext", _editContext);
        builder.AddComponentParameter(203, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveSettlement));
        // The form's own EditContext argument is ignored; every binding in the content refers to
        // _settlementToSave directly.
        builder.AddComponentParameter(204, "ChildContent", (RenderFragment<EditContext>)(_ => form =>
        {
            // Validates _settlementToSave through the EditContext; its messages appear in the
            // ValidationMessage components below.
            form.OpenComponent<FluentValidationValidator>(205);
            form.CloseComponent();

            form.OpenElement(206, "div");
            form.AddAttribute(207, "class", "eds-form-group mb-4 max-w-3xl");

            form.OpenElement(208, "label");
            form.AddAttribute(209, "class", "block eds-input__label");
            form.AddAttribute(210, "for", "settlement-name");
            form.AddContent(211, General.Name);
            form.CloseElement();

            form.OpenComponent<InputText>(212);
            form.AddComponentParameter(213, "class", "eds-input fs-exclude");
            form.AddComponentParameter(214, "id", "settlement-name");
            // The browser stops typing past 100 characters; validation still runs on submit.
            form.AddComponentParameter(215, "maxlength", "100");
            form.AddComponentParameter(216, "DisplayName", General.Name);
            form.AddComponentParameter(217, "Value", _settlementToSave.Name);
            // ValueChanged writes straight into the edit copy, so the settlement shown elsewhere
            // keeps its old name until a save and reload.
            form.AddComponentParameter(218, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _settlementToSave.Name = value));
            // ValueExpression lets the EditContext identify the Name field, so its validation
            // messages and the ValidationMessage below refer to the same field.
            form.AddComponentParameter(219, "ValueExpression", (Expression<Func<string>>)(() => _settlementToSave.Name));
            form.CloseComponent();

            form.OpenComponent<ValidationMessage<string>>(220);
            form.AddComponentParameter(221, "For", (Expression<Func<string>>)(() => _settlementToSave.Name));
            form.CloseComponent();

            // Errors on the agreement set, such as a rule about its contents, show under the name
            // field because the form has no agreement inputs of its own.
            form.OpenComponent<ValidationMessage<HashSet<Agreement>>>(222);
            form.AddComponentParameter(223, "For", (Expression<Func<HashSet<Agreement>>>)(() => _settlementToSave.Agreements));
            form.CloseComponent();

            // The server's duplicate-name answer is shown apart from the validator, since it comes
            // from the save path rather than validation.
            if (_settlementNameExists)
            {
                form.OpenElement(224, "div");
                form.AddAttribute(225, "class", "validation-message");
                form.AddAttribute(226, "id", "settlement-name-exists");
                form.AddContent(227, ManageClaim.SettlementNameExistsMessage);
                form.CloseElement();
            }

            form.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void BuildPanels(RenderTreeBuilder builder)
    {
        // The panels look up their data when they are created, so each is rendered only while
        // open and starts afresh every time.
        if (_showApprovePanel)
        {
            builder.OpenComponent<ApproveWorkflowPanel>(300);
            builder.AddComponentParameter(301, "ClaimOrSettlement", _settlement);
            builder.AddComponentParameter(302, "ShowSettlementsInsteadOfClaims", ActiveTenant.ShowSettlementsInsteadOfClaims);
            builder.AddComponentParameter(303, "ShowModal", _showApprovePanel);
            builder.AddComponentParameter(304, "IsSettlementsMode", true);
            builder.AddComponentParameter(305, "PanelClosed", EventCallback.Factory.Create(this, CloseApprovePanel));
            builder.AddComponentParameter(306, "GetClaimOrSettlement", GetSettlement);
            builder.CloseComponent();
        }

        // Opened only through the Configure collaborators button, which needs CanEdit and
        // CanConfigureCollaborators.
        if (_showCollaboratorsPanel)
        {
            builder.OpenComponent<SelectIncludedLeadCollaboratorsPanel>(307);
            builder.AddComponentParameter(308, "ClaimOrSettlement", _settlement);
            builder.AddComponentParameter(309, "ShowSettlementsInsteadOfClaims", ActiveTenant.ShowSettlementsInsteadOfClaims);
            builder.AddComponentParameter(310, "ShowModal", _showCollaboratorsPanel);
            builder.AddComponentParameter(311, "IsSettlementsMode", true);
            builder.AddComponentParameter(312, "PanelClosed", EventCallback.Factory.Create(this, CloseCollaboratorsPanel));
            // After a change in the panel, the parent reloads through the same GetSettlement
            // callback as the page's own actions.
            builder.AddComponentParameter(313, "GetClaimOrSettlement", GetSettlement);
            builder.CloseComponent();
        }

        // The resolve modal shows the latest query, so it exists only while the settlement is
        // queried.
        if (_settlement.Status == ClaimStatus.Queried)
        {
            // Captured into _resolveWorkflowQueryModal; OpenResolveQueryModal calls OpenModal on
            // it.
            builder.OpenComponent<ResolveWorkflowQueryModal>(314);
            builder.AddComponentParameter(315, "ClaimOrSettlement", _settlement);
            // A resolved query reloads the settlement through the parent, which leaves Queried and
            // removes this modal.
            builder.AddComponentParameter(316, "ClaimOrSettlementChanged", GetSettlement);
            builder.AddComponentParameter(317, "TenantCurrency", ActiveTenant.DefaultCurrency);
            builder.AddComponentParameter(318, "ShowSettlementsInsteadOfClaims", ActiveTenant.ShowSettlementsInsteadOfClaims);
            builder.AddComponentParameter(319, "IsSettlementsMode", true);
            builder.AddComponentReferenceCapture(320, component => _resolveWorkflowQueryModal = (ResolveWorkflowQueryModal)component);
            builder.CloseComponent();
        }

        // One modal serves delete, post and settle; its heading, description and action come from
        // the fields OpenConfirmActionModal last set.
        builder.OpenComponent<ConfirmActionModal>(321);
        builder.AddComponentParameter(322, "Heading", _confirmActionHeading);
        builder.AddComponentParameter(323, "Description", _confirmActionDescription);
        builder.AddComponentParameter(324, "CanSave", !_isSaving);
        builder.AddComponentParameter(325, "ConfirmAction", EventCallback.Factory.Create(this, ConfirmAction));
        builder.AddComponentReferenceCapture(326, component => _confirmActionModal = (ConfirmActionModal)component);
        builder.CloseComponent();

        builder.OpenComponent<ConfirmRemoveAgreementModal>(327);
        // Recomputed on every render, so the list always matches the edit copy's current agreement
        // set.
        builder.AddComponentParameter(328, "AgreementsNames", RemovedAgreementNames);
        builder.AddComponentParameter(329, "ShowSettlementsInsteadOfClaims", ActiveTenant.ShowSettlementsInsteadOfClaims);
        builder.AddComponentParameter(330, "IsSettlementsMode", true);
        builder.AddComponentParameter(331, "CanSave", !_isSaving);
        // Confirming sends the save directly, skipping the duplicate check that SaveSettlement has
        // already passed.
        builder.AddComponentParameter(332, "ConfirmAction", EventCallback.Factory.Create(this, SendSaveSettlement));
        builder.AddComponentReferenceCapture(333, component => _confirmRemoveAgreementModal = (ConfirmRemoveAgreementModal)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once per component instance, before the first OnParametersSet.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The user key is compared with the current step's users to decide whether Approve shows.
        _userId = (await AuthenticationStateTask).User.GetUserKey();

        // Both flag lookups start before either is awaited, so they run concurrently.
        Task<bool> enableSubscribeFunctionalityTask =
            FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSubscribeFunctionality);
        Task<bool> enableConfigurableErpColumnsFunctionalityTask =
            FeatureFlagService.IsEnabled(FeatureFlagNames.ConfigurableErpColumns);

        await Task.WhenAll(enableSubscribeFunctionalityTask, enableConfigurableErpColumnsFunctionalityTask);
        // Reading Result does not block here, because WhenAll has already completed both tasks.
        _enableSubscribeFunctionality = enableSubscribeFunctionalityTask.Result;
        _enableConfigurableErpColumnsFunctionality = enableConfigurableErpColumnsFunctionalityTask.Result;
    }

    /// <summary>
    /// Runs on every parameter change, including each reload the parent makes after GetSettlement.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Without a settlement there is nothing to show, so the page returns to the listing.
        if (Settlement is null)
        {
            NavigateToListing();
            return;
        }

        // With no tenant cascaded, nothing is mapped and the page stays empty.
        if (ActiveTenant is not null)
        {
            // A later tenant switch leaves this settlement for that tenant's listing.
            _cachedTenantKey ??= ActiveTenant.Id;
            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToListing();
                return;
            }

            // The order matters: SetCurrentWorkflowStepApprovers reads the workflow from
            // _settlement, which HandleSuccessfulResult has just replaced.
            HandleSuccessfulResult(Settlement);
            SetMenuCrumb(Settlement.Name);
            SetCurrentWorkflowStepApprovers();
        }
    }

    /// <summary>
    /// The approve button shows while the settlement waits at a workflow step (draft, open or on
    /// hold), has a value, is not deleted, and the signed-in user is one of the current step's
    /// approvers.
    /// </summary>
    private bool ShowApproveButton()
    {
        // A settlement without a value cannot be approved, even by an approver of the current
        // step.
        return _settlement.DeletedOn == null
            && _settlement.Status is ClaimStatus.Draft or ClaimStatus.Open or ClaimStatus.OnHold
            && _settlement.Value.HasValue
            && (_approvalWorkflowStepApprovers?.Any(u => u.Id == _userId) ?? false);
    }

    /// <summary>
    /// Cleared first so a reload where the workflow has no current step leaves no approvers from
    /// the last settlement.
    /// </summary>
    private void SetCurrentWorkflowStepApprovers()
    {
        _approvalWorkflowStepApprovers = null;
        var workflowStepId = _settlement.Workflow?.CurrentStepId;
        if (workflowStepId is null)
        {
            return;
        }

        // A step with a workflow group draws its approvers from the group's users; the
        // collaborator step from its lead collaborators.
        _approvalWorkflowStepApprovers = _settlement.Workflow!.Steps!
            .Where(s => s.Id == workflowStepId)
            .SelectMany(s => s.WorkflowGroup?.Users ?? s.LeadCollaborators ?? [])
            .ToArray();
    }

    /// <summary>
    /// Builds every derived view from the mapped settlement: activities, workflow bar, comments
    /// ordered oldest first, files, agreements, attachments and payments, then the local model.
    /// </summary>
    private void HandleSuccessfulResult(MappedClaimOrSettlement settlement)
    {
        // A missing settlement name on an activity becomes an empty string.
        _activityData = settlement.Activities.Select(o => new ActivityData(o.Timestamp, o.Event, o.ClaimOrSettlementName ?? string.Empty, o.UserName, o.ClaimOrSettlementId, o.Id, o.JsonPayload)).ToArray();

        if (settlement.Workflow is not null)
        {
            _workflowState = new WorkflowProgressBar.WorkflowState(
                settlement.Workflow.Steps!.Select(s => ConvertWorkflowStep(settlement, s)).ToArray());
        }

        var comments = settlement.Comments
            .Select(o => new ClaimsManagement.Shared.Features.Manage.Shared.Comment(o.Id, o.CreatedAt, o.UserId, o.UserName, o.CommentText, o.CommentType, o.IsExternal))
            .OrderBy(o => o.CreatedAt)
            .ToList();

        var files = settlement.Files.Select(o => new ClaimsManagement.Shared.Features.Manage.Shared.File(o.Name, o.Bytes, o.Hidden)).ToList();

        // A missing agreement list becomes an empty one; the agreement id becomes a string, which
        // is the form RemoveAgreement and RemovedAgreementNames compare.
        var settlementAgreements = settlement.Agreements != null
            ? settlement.Agreements
                .Select(o => new Agreement(o.Id.ToString(), o.InternalId, o.Name, o.StartDate, o.EndDate,
                    o.Type, o.Value, o.AdjustmentValue, o.ErpColumnHeaderValues, o.SelectedTax, o.Category, o.References,
                    o.ExternalId)).ToList()
            : [];

        // Internal users see hidden attachments too, so they can show them again.
        var attachments = settlement.Attachments
            .Select(a => new Attachment(a.Name, a.BlobIdentifier, a.Type, a.Hidden, a.RequestedAt, a.GeneratedAt, a.SizeInBytes))
            .ToList();

        // Payments stay null when the settlement has none, rather than becoming an empty list.
        var payments = settlement.Payments?.Select(p => new Payment(p.Id, p.Value, p.Reference, p.Date)).ToList();

        _tenantDetails = settlement.TenantDetails;
        // The tenant id comes from the active tenant, not from the settlement.
        _settlement = new ClaimOrSettlementModel(
            settlement.Id,
            settlement.Name,
            ActiveTenant.Id,
            settlement.TradingPartnerId,
            settlement.TradingPartnerName,
            settlement.StartDate,
            settlement.EndDate,
            settlement.Status,
            settlement.Value,
            settlement.DeletedOn,
            comments, settlement.IsSubscribed,
            settlement.GenerationDate,
            files,
            attachments,
            settlement.Workflow,
            settlementAgreements,
            payments,
            settlement.CurrencySymbol);

        // Set last, after every field the render reads has been filled.
        _settlementExists = true;
    }

    /// <summary>
    /// Turns one domain workflow step into the progress bar's step, with a state for the step and
    /// an approval state for each of its users.
    /// </summary>
    private static WorkflowStep ConvertWorkflowStep(MappedClaimOrSettlement settlement, ClaimsManagement.Shared.Features.Manage.Shared.WorkflowStep step)
    {
        var approvers = step.Approvers ?? [];
        // Any recorded approver marks the step Approved; otherwise the current step is PendingEdit
        // while queried and Pending in any other status, and every other step is Unvisited.
        var state = approvers.Any() ? WorkflowStepState.Approved :
            step.Id == settlement.Workflow.CurrentStepId
                ? settlement.Status == ClaimStatus.Queried ? WorkflowStepState.PendingEdit : WorkflowStepState.Pending
                : WorkflowStepState.Unvisited;
        // Collaborator steps list their lead collaborators and other steps their group's users;
        // this is chosen by IsCollaboratorStep, where SetCurrentWorkflowStepApprovers checks for a
        // group first.
        var users = (step.IsCollaboratorStep ? step.LeadCollaborators : step.WorkflowGroup?.Users) ?? [];
        // Example: approvers holding U1's id on a step with users U1 and U2 marks the step
        // Approved, U1 Approved and U2 NotApproved.
        return new WorkflowStep(step.Name, state, users.Select(u =>
            new WorkflowStepUser(u.Name,
                approvers.Contains(u.Id) ? WorkflowStepUserApprovalState.Approved : WorkflowStepUserApprovalState.NotApproved)));
    }

    private void StartEditing()
    {
        // The edit works on a copy of the name and the agreement set; the settlement on screen
        // only changes once the save has reloaded it.
        _settlementToSave = new SettlementToSave(_settlement.Id, _settlement.Name, ActiveTenant.Id, _settlement.TradingPartnerId, _settlement.Agreements);
        // A new EditContext per edit drops validation messages left from an earlier edit.
        _editContext = new EditContext(_settlementToSave);
        // Clears the name-exists message an earlier attempt may have left.
        _settlementNameExists = false;
        _isEditing = true;
    }

    /// <summary>
    /// The edit copy is left as it is; StartEditing builds a new one the next time, so its changes
    /// are simply discarded.
    /// </summary>
    private void CancelEditing()
    {
        _isEditing = false;
        _settlementNameExists = false;
    }

    private void RemoveAgreement(string agreementId)
    {
        // Removes by string id, so the matching agreement is dropped whichever instance is held.
        _settlementToSave.Agreements.RemoveWhere(a => a.Id == agreementId);
    }

    private void AddAgreements(ICollection<Agreement> agreements)
    {
        // The set does not add an agreement it already counts as equal, so picking the same one
        // twice keeps a single copy.
        foreach (var agreement in agreements)
        {
            _settlementToSave.Agreements.Add(agreement);
        }
    }

    /// <summary>
    /// Runs once the form is valid: a name another settlement has is refused; removing agreements
    /// asks for confirmation first; otherwise the settlement is saved at once.
    /// </summary>
    private async Task SaveSettlement()
    {
        // A second submit while a request is in flight is ignored.
        if (_isSaving)
        {
            return;
        }

        _isSaving = true;
        var duplicateCheck = await Mediator.Send(new CheckDuplicateSettlementNamesOnUpdateRequest(_settlementToSave));
        // Cleared before any branch below, so a save sent next by SendSaveSettlement is not
        // blocked by its own guard.
        _isSaving = false;

        // A failed check refuses the save; it is not treated as "no duplicate".
        if (!duplicateCheck.IsSuccess)
        {
            ToastService.RaiseError(ManageClaim.UnableToSaveSettlementMessage);
            return;
        }

        // The payload is true when another settlement already uses this name; the flag also drives
        // the message under the name field.
        _settlementNameExists = duplicateCheck.Payload;
        if (_settlementNameExists)
        {
            ToastService.RaiseError(ManageClaim.SettlementNameExistsMessage);
            return;
        }

        // The save waits for the remove-agreement modal, whose confirm calls SendSaveSettlement.
        if (RemovedAgreementNames.Any())
        {
            _confirmRemoveAgreementModal.IsModalOpen = true;
            return;
        }

        await SendSaveSettlement();
    }

    /// <summary>
    /// Sends the edit copy, then on success ends editing and reloads through the parent; on failure
    /// editing stays open with the copy as it was so the user can try again.
    /// </summary>
    private async Task SendSaveSettlement()
    {
        if (_isSaving)
        {
            return;
        }

        _isSaving = true;
        var result = await Mediator.Send(new SaveSettlementRequest(_settlementToSave));
        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaim.SettlementSavedMessage);
            _isEditing = false;
            await GetSettlement.InvokeAsync();
        }
        else
        {
            ToastService.RaiseError(ManageClaim.UnableToSaveSettlementMessage);
        }

        // Reset on both outcomes, so another save is possible after a failure.
        _isSaving = false;
    }

    private void OpenApprovePanel()
    {
        _showApprovePanel = true;
    }

    private void CloseApprovePanel()
    {
        _showApprovePanel = false;
    }

    private void OpenCollaboratorsPanel()
    {
        _showCollaboratorsPanel = true;
    }

    private void CloseCollaboratorsPanel()
    {
        _showCollaboratorsPanel = false;
    }

    /// <summary>
    /// Does nothing when the modal is not rendered, which is whenever the settlement is not
    /// Queried.
    /// </summary>
    private void OpenResolveQueryModal()
    {
        _resolveWorkflowQueryModal?.OpenModal();
    }

    /// <summary>
    /// Entering query mode switches to the comments, where the query is written.
    /// </summary>
    private void QuerySettlement()
    {
        // Example: the first click sets query mode and shows the comments; a second click clears
        // it and leaves the comments showing.
        _isQuerying = !_isQuerying;
        if (_isQuerying)
        {
            _activityLogVisible = false;
        }
    }

    /// <summary>
    /// A sent query leaves query mode; the reload shows the settlement as Queried.
    /// </summary>
    private async Task AfterQuery()
    {
        // Cleared before the reload so the Comments component leaves query mode even while the
        // reload runs.
        _isQuerying = false;
        await GetSettlement.InvokeAsync();
    }

    private void OpenDeleteModal() => OpenConfirmActionModal(General.ConfirmDeletion, ManageClaim.SettlementDeletionQuestion, DeleteSettlement);

    private void OpenPostModal() => OpenConfirmActionModal(ManageClaim.ConfirmMarkingAsPostedSettlement, ManageClaim.MarkingAsPostedQuestionSettlement, PostSettlement);

    private void OpenSettleModal() => OpenConfirmActionModal(ManageClaim.ConfirmMarkingAsSettledSettlement, ManageClaim.MarkingAsSettledQuestionSettlement, SettleSettlement);

    /// <summary>
    /// The action is stored now and run only when the user confirms through ConfirmAction.
    /// </summary>
    private void OpenConfirmActionModal(string heading, string description, Func<Task> action)
    {
        _confirmActionHeading = heading;
        _confirmActionDescription = description;
        _confirmAction = action;
        _confirmActionModal.IsModalOpen = true;
    }

    private async Task ConfirmAction()
    {
        // A modal confirmed before any action was set, or confirmed again while one runs, does
        // nothing.
        if (_confirmAction is null || _isSaving)
        {
            return;
        }

        _isSaving = true;
        // The stored action stays after it runs, so the next open of the modal must set its own.
        await _confirmAction();
        _isSaving = false;
    }

    private async Task DeleteSettlement()
    {
        // Only on success is the settlement reloaded; a failure leaves the page as it was with an
        // error toast.
        var result = await Mediator.Send(new DeleteSettlementRequest(_settlement.Id));
        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaim.SettlementDeleteSuccessMessage);
            await GetSettlement.InvokeAsync();
        }
        else
        {
            ToastService.RaiseError(ManageClaim.UnableToDeleteSettlementMessage);
        }
    }

    /// <summary>
    /// Reloads whether or not the request succeeded, so the page shows the server's current status
    /// either way.
    /// </summary>
    private async Task PostSettlement()
    {
        var result = await Mediator.Send(new MarkSettlementAsPostedRequest(_settlement.Id));
        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaim.SettlementPostedSuccessMessage);
        }
        else
        {
            // The server's error text is shown as it is, unlike delete and save, which use fixed
            // messages.
            ToastService.RaiseError(result.ErrorPayload);
        }

        await GetSettlement.InvokeAsync();
    }

    private async Task SettleSettlement()
    {
        // Like posting, the settlement is reloaded after both outcomes and a failure shows the
        // server's error text.
        var result = await Mediator.Send(new MarkSettlementAsSettledRequest(_settlement.Id));
        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaim.SettlementSettledSuccessMessage);
        }
        else
        {
            ToastService.RaiseError(result.ErrorPayload);
        }

        await GetSettlement.InvokeAsync();
    }

    private void NavigateToListing()
    {
        // The listing path is built from the active tenant's identifier.
        NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/settlements-listing");
    }

    private void ShowActivityLog()
    {
        _activityLogVisible = true;
    }

    private void ShowComments()
    {
        _activityLogVisible = false;
    }

    /// <summary>
    /// Builds the queried banner from two step names: the current step's, replaced by the trading
    /// partner's name when it is a collaborator step, and the first workflow step's.
    /// </summary>
    private string GetQueriedMessage()
    {
        // Only called while the settlement is Queried, so the workflow and its current step exist.
        var currentStep = _settlement.Workflow.Steps!.First(s => s.Id == _settlement.Workflow.CurrentStepId);
        // The second value always comes from the workflow's first step, not from the current one.
        var step = _settlement.Workflow.Steps!.First();
        var name = currentStep.IsCollaboratorStep ? _settlement.TradingPartnerName : currentStep.Name;

        return string.Format(ManageClaim.SettlementQueried, name, step.Name);
    }

    private void SetMenuCrumb(string settlementName)
    {
        // Guarded so repeated parameter sets do not push the breadcrumb again.
        if (_menuCrumbSet)
        {
            return;
        }

        BreadcrumbsState.SetCurrentPage(settlementName, Breadcrumbs.Settlements);
        _menuCrumbSet = true;
    }
}
