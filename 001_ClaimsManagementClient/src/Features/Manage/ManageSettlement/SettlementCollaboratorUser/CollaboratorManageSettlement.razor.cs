/*
 * Shows a single settlement to a collaborator user as a read-only page, with details on the left,
 * an activity log or comments panel on the right, a workflow progress bar with Query and Approve
 * actions along the bottom, and an approval confirmation overlay. OnInitializedAsync reads the
 * user key and a feature flag. OnParametersSet maps the Settlement parameter into local view state
 * through HandleSuccessfulResult, SetMenuCrumb and SetCurrentWorkflowStepApprovers. Approving and
 * querying both invoke the parent's GetSettlement callback, and the reloaded parameter flows back
 * through OnParametersSet. The page sends the user to the settlements listing when the parameter
 * is null or the active tenant changes.
 */
using ClaimsManagement.Client.Features.Manage.Shared.Activity;
using ClaimsManagement.Client.Features.Manage.Shared.Comments;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Enable.Design.Info;
using Enable.Design.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Extensions;
using SettlementDetails = ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementDetails;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementCollaboratorUser;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

[Authorize]
public partial class CollaboratorManageSettlement : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts as an empty model and is replaced in HandleSuccessfulResult. The page body is not
    /// rendered until _settlementExists is set, so this placeholder is never shown.
    /// </summary>
    private ClaimOrSettlementModel _settlement = new ClaimOrSettlementModel();
    private bool IsDeletedSettlement => _settlement.DeletedOn != null;
    /// <summary>
    /// A new instance is created on each mapping in HandleSuccessfulResult. Dispose detaches the
    /// field-changed handler from whichever instance is current.
    /// </summary>
    private EditContext _editContext;

    #region Inject Services

    /// <summary>
    /// When this cascaded value is null, OnParametersSet maps nothing and the page body stays
    /// blank.
    /// </summary>
    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; }

    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationStateTask { get; set; }

    /// <summary>
    /// All displayed data is copied from this parameter. A null value sends the user back to the
    /// settlements listing.
    /// </summary>
    [Parameter] public MappedClaimOrSettlement Settlement { get; set; }

    [Inject] private BreadcrumbsState BreadcrumbsState { get; set; }
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; }
    [Inject] private NavigationManager NavManager { get; set; }
    [Inject] private IMediator Mediator { get; set; }
    [Inject] private EnableToastService ToastService { get; set; }
    /// <summary>
    /// The parent reloads the settlement through this callback. It is called after an approval
    /// attempt and after a query is sent, and the fresh value comes back through OnParametersSet.
    /// </summary>
    [Parameter] public EventCallback GetSettlement { get; set; }

    #endregion

    /// <summary>
    /// Chooses which right-hand panel is visible: true shows the activity log and false shows the
    /// comments.
    /// </summary>
    private bool _activityLogVisible = true;
    /// <summary>
    /// While true, the confirmation overlay is rendered on top of the page.
    /// </summary>
    private bool _isApproving;
    /// <summary>
    /// Set for the whole duration of an approval request so a repeated confirm click returns early
    /// instead of sending a second request.
    /// </summary>
    private bool _isSubmittingApproval;
    private TenantDetails _tenantDetails;
    private bool _settlementExists;
    private ActivityData[] _activityData;
    private Guid _userId;
    /// <summary>
    /// Holds the users who may act on the current workflow step. It stays null when the settlement
    /// has no workflow, and the button check treats null as not an approver.
    /// </summary>
    private WorkflowUser[] _approvalWorkflowStepApprovers;
    private bool _isQuerying;
    /// <summary>
    /// Ensures the breadcrumb is written only once per component instance, even though the
    /// parameter is mapped on every reload.
    /// </summary>
    private bool _menuCrumbSet;
    private bool _enableConfigurableErpColumnsFunctionality;
    /// <summary>
    /// Holds the tenant id seen on the first mapping. A different id later on means the tenant has
    /// switched.
    /// </summary>
    private Guid? _cachedTenantKey;
    
    /// <summary>
    /// Starts with no steps, and keeps its previous value when a mapped settlement has no workflow.
    /// </summary>
    private Enable.Design.Workflow.WorkflowProgressBar.WorkflowState _workflowState = new([]);

    /// <summary>
    /// The sequence numbers are fixed literals that increase through the method, and each
    /// conditional block has its own range. Blazor's diff uses them to match output between
    /// renders, so any new element needs a unique number that fits this order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until the first successful mapping, only the approval overlay can be rendered.
        if (_settlementExists)
        {
            var isQueried = _settlement.Status == ClaimStatus.Queried;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col h-[calc(100%-4rem)] p-8");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex justify-between items-center");
            builder.OpenElement(4, "h1");
            builder.AddContent(5, ManageClaim.SettlementHeader);
            builder.CloseElement();
            builder.CloseElement();

            if (isQueried)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "pb-3");
                builder.OpenComponent<InfoMessage>(8);
                builder.AddComponentParameter(9, "Display", InfoMessage.DisplayType.Banner);
                builder.AddComponentParameter(10, "Status", InfoMessage.StatusType.Warning);
                // GetQueriedMessage looks up the current workflow step, so this banner relies on
                // the queried settlement having a workflow with a current step.
                builder.AddComponentParameter(11, "Message", GetQueriedMessage());
                builder.CloseComponent();
                builder.CloseElement();
            }

            // When the queried banner is shown, the content area gives up an extra 4rem so both
            // columns still fit under it.
            var contentHeight = isQueried
                ? "h-[calc(100%-calc(var(--eds-font-line-height-xxl)*1rem)-4rem)]"
                : "h-[calc(100%-calc(var(--eds-font-line-height-xxl)*1rem))]";

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex flex-row " + contentHeight);

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "flex-1 w-1/2 pr-8 border-r border-steel-20 overflow-y-scroll");
            builder.OpenElement(16, "h3");
            builder.AddAttribute(17, "id", "name");
            builder.AddAttribute(18, "class", "inline-block max-w-3xl overflow-hidden text-ellipsis fs-exclude");
            builder.AddContent(19, _settlement.Name);
            builder.CloseElement();

            // Details are shown read-only here: editing flags are false and the agreement change
            // callbacks do nothing.
            builder.OpenComponent<SettlementDetails>(20);
            builder.AddComponentParameter(21, "SettlementModel", _settlement);
            builder.AddComponentParameter(22, "IsDeletedSettlement", IsDeletedSettlement);
            builder.AddComponentParameter(23, "EnableConfigurableErpColumnsFunctionality", _enableConfigurableErpColumnsFunctionality);
            builder.AddComponentParameter(24, "TenantDetails", _tenantDetails);
            builder.AddComponentParameter(25, "IsAgreementDetailsEditable", false);
            builder.AddComponentParameter(26, "ShowSettlementsInsteadOfClaims", ActiveTenant.ShowSettlementsInsteadOfClaims);
            builder.AddComponentParameter(27, "TenantCurrency", ActiveTenant.DefaultCurrency);
            builder.AddComponentParameter(28, "IsEditingSettlement", false);
            builder.AddComponentParameter(29, "SettlementAgreementIdToRemove",
                EventCallback.Factory.Create<string>(this, () => { }));
            builder.AddComponentParameter(30, "AddAgreementsToSettlementToSave",
                EventCallback.Factory.Create<ICollection<Agreement>>(this, () => { }));
            builder.AddComponentParameter(31, "UserPermissionType", Settlement.UserPermissionType);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "flex-1 w-1/2 pl-8");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "flex flex-row justify-between");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "flex");

            builder.OpenElement(38, "label");
            builder.AddAttribute(39, "class", "mt-2");
            builder.AddContent(40, ManageClaim.Show);
            builder.AddContent(41, ":");
            builder.CloseElement();

            builder.OpenElement(42, "button");
            // The Log and Comments buttons test _activityLogVisible in opposite ways, so exactly
            // one of them is styled as active.
            builder.AddAttribute(43, "class", "ml-4 mb-6 eds-button eds-button--square " + (_activityLogVisible ? "eds-button--prominent" : ""));
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowActivityLog));
            builder.AddContent(45, ManageClaim.Log);
            builder.CloseElement();

            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "id", "comments");
            builder.AddAttribute(48, "class", "mb-6 ml-4 eds-button eds-button--square " + (_activityLogVisible ? "" : "eds-button--prominent"));
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowComments));
            builder.AddContent(50, ManageClaim.Comments);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Both panels are always rendered and only toggled with the hidden class, so the
            // Comments component keeps its state when the user switches panels.
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "inline fs-exclude " + (_activityLogVisible ? "" : "hidden"));
            builder.OpenComponent<Shared.Activity.ActivityTile>(53);
            builder.AddComponentParameter(54, "ActivityData", _activityData);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "inline fs-exclude " + (_activityLogVisible ? "hidden" : ""));
            builder.OpenComponent<ClaimsManagement.Client.Features.Manage.Shared.Comments.Comments>(57);
            builder.AddComponentParameter(58, "CommentsData", _settlement.Comments);
            builder.AddComponentParameter(59, "ClaimOrSettlementId", (Guid?)_settlement.Id);
            builder.AddComponentParameter(60, "ClaimOrSettlementName", _settlement.Name);
            // Query mode is passed to Comments, which then sends the user's text as a query rather
            // than a plain comment.
            builder.AddComponentParameter(61, "IsQuerying", _isQuerying);
            // After a query is submitted, query mode ends and the parent reloads the settlement so
            // the status becomes Queried and the action buttons disappear.
            builder.AddComponentParameter(62, "AfterQuery", EventCallback.Factory.Create(this, AfterQuery));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "flex eds-control-region py-4 px-8 w-full justify-between");
            builder.OpenComponent<WorkflowProgressBar>(65);
            builder.AddComponentParameter(66, "Workflow", _workflowState);
            builder.CloseComponent();

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "space-x-4");

            // Only a settlement that is approved (closed and every status after it), deleted or
            // queried is locked from further action on this page.
            var canAct = _settlement.Status is not (ClaimStatus.Closed or ClaimStatus.ReadyToPost or ClaimStatus.Posted or ClaimStatus.ReadyToAllocate or ClaimStatus.Settled)
                && _settlement.DeletedOn == null
                && _settlement.Status != ClaimStatus.Queried;

            // Query and Approve appear only when the settlement can be acted on, has a value and
            // the user is among the current step's approvers. For example, an unlocked settlement
            // with a value, whose current step group lists this user, shows both buttons. If the
            // settlement has no workflow the approver array is null, so the buttons are hidden.
            if (canAct && _settlement.Value.HasValue
                && (_approvalWorkflowStepApprovers?.Any(u => u.Id == _userId) ?? false))
            {
                // The same button enters and leaves query mode, and its label follows _isQuerying.
                var queryLabel = _isQuerying ? General.CancelQuery : General.Query;

                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "class", "eds-button");
                builder.AddAttribute(71, "type", "button");
                builder.AddAttribute(72, "aria-label", queryLabel);
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, QuerySettlement));
                builder.AddContent(74, queryLabel);
                builder.CloseElement();

                builder.OpenElement(75, "button");
                builder.AddAttribute(76, "class", "eds-button");
                builder.AddAttribute(77, "type", "button");
                builder.AddAttribute(78, "aria-label", General.Approve);
                builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApproveSettlement));
                builder.AddContent(80, General.Approve);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // The overlay sits outside the settlement block and depends only on _isApproving.
        if (_isApproving)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "absolute top-0 left-0 right-0 bottom-0 flex items-center justify-center");

            builder.OpenElement(83, "div");
            // Clicking this backdrop, which is layered below the dialog's z-index, cancels the
            // approval just as the Cancel button does.
            builder.AddAttribute(84, "class", "absolute top-0 left-0 right-0 bottom-0 bg-steel-50 opacity-50 z-[1001]");
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelApprove));
            builder.CloseElement();

            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "rounded shadow-lg z-[1002]");

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "p-6 bg-white rounded-t");
            builder.OpenElement(90, "h2");
            builder.AddContent(91, ManageClaim.ConfirmApproval);
            builder.CloseElement();
            builder.OpenElement(92, "p");
            builder.AddContent(93, ManageClaim.SettlementApprovalQuestion);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "flex justify-between bg-steel-10 px-6 py-3 rounded-b border-t border-steel-20");

            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "class", "eds-button eds-button--prominent");
            // Only this confirm button sends the approval; the Approve button in the footer only
            // opens the dialog.
            builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApproveWorkflowStep));
            builder.AddAttribute(99, "type", "button");
            builder.AddAttribute(100, "id", "confirm-approval-button");
            builder.AddAttribute(101, "aria-label", General.Approve);
            builder.AddContent(102, General.Approve);
            builder.CloseElement();

            builder.OpenElement(103, "button");
            builder.AddAttribute(104, "class", "eds-button ml-2");
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelApprove));
            builder.AddAttribute(106, "type", "button");
            builder.AddAttribute(107, "aria-label", General.Cancel);
            builder.AddContent(108, General.Cancel);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
    
    /// <summary>
    /// The user key read here is later compared against the current step's approvers to decide
    /// whether the action buttons are shown.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authenticationState = await AuthenticationStateTask;
        _userId = authenticationState.User.GetUserKey();

        // Both flags are requested in parallel and awaited together. Only the configurable ERP
        // columns result is stored for the page.
        Task<bool> enableSubscribeFunctionalityTask =
            FeatureFlagService.IsEnabled(FeatureFlagNames.EnableSubscribeFunctionality);
        Task<bool> enableConfigurableErpColumnsFunctionalityTask =
            FeatureFlagService.IsEnabled(FeatureFlagNames.ConfigurableErpColumns);

        await Task.WhenAll(enableSubscribeFunctionalityTask, enableConfigurableErpColumnsFunctionalityTask);
        _enableConfigurableErpColumnsFunctionality = enableConfigurableErpColumnsFunctionalityTask.Result;
    }

    /// <summary>
    /// Runs on first load and again each time the parent passes parameters, including after a
    /// GetSettlement reload, so all local view state is rebuilt from the latest settlement.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Settlement is null)
        {
            NavigateToListing();
            return;
        }

        if (ActiveTenant is not null)
        {
            // The first tenant seen is cached. If a later render brings a different tenant, the
            // user is redirected instead of seeing a settlement loaded under the old tenant.
            _cachedTenantKey ??= ActiveTenant.Id;
            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToListing();
                return;
            }

            HandleSuccessfulResult(Settlement);
            SetMenuCrumb(Settlement.Name);
            SetCurrentWorkflowStepApprovers();
        }
    }

    /// <summary>
    /// The guard stops a second request while one is in flight. When the settlement has no value,
    /// the method returns before any request is sent.
    /// </summary>
    private async Task ApproveWorkflowStep()
    {
        if (_isSubmittingApproval)
        {
            return;
        }

        _isApproving = true;
        var isApprovalNecessary = _settlement.Value.HasValue;
        if (!isApprovalNecessary)
        {
            return;
        }

        // This flag is set before the await, so a click that arrives during the request returns at
        // the guard.
        _isSubmittingApproval = true;
        var response = await Mediator.Send(new ApproveOpenWorkflowStepRequest(Settlement.Id));
        if (response.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaim.SettlementApprovedSuccessMessage);
        }
        else
        {
            ToastService.RaiseError(ManageClaim.UnableToApproveClaimOrSettlement);
        }

        // The parent reloads whether the request succeeded or failed, so the status and buttons
        // reflect the server state. The flags are cleared only after the reload completes.
        if (GetSettlement.HasDelegate)
        {
            await GetSettlement.InvokeAsync();
        }
        
        _isApproving = false;
        _isSubmittingApproval = false;
    }
    
    /// <summary>
    /// Approvers come from the step whose id matches CurrentStepId: that step's group users if it
    /// has a group, otherwise its lead collaborators. For example, a current step whose group has
    /// two users gives those two users. With no workflow, the field is left unchanged.
    /// </summary>
    private void SetCurrentWorkflowStepApprovers()
    {
        if (_settlement.Workflow is null)
        {
            return;
        }

        var workflowStepId = _settlement.Workflow.CurrentStepId;
        if (workflowStepId.HasValue)
        {
            _approvalWorkflowStepApprovers = _settlement.Workflow.Steps
                .Where(s => s.Id == workflowStepId)
                .SelectMany(s => s.WorkflowGroup?.Users ?? s.LeadCollaborators)
                .ToArray();
        }
        else
        {
            // With no current step, nobody matches the approver check, so the Query and Approve
            // buttons are hidden.
            _approvalWorkflowStepApprovers = Array.Empty<WorkflowUser>();
        }
    }
    

    /// <summary>
    /// Copies the mapped settlement into the view model, the activity list and the workflow bar. It
    /// then marks the settlement as present and builds a fresh EditContext. Nothing happens unless
    /// both the settlement and the tenant are present.
    /// </summary>
    private void HandleSuccessfulResult(MappedClaimOrSettlement? settlement)
    {
        if (settlement is not null && ActiveTenant is not null)
        {
            _activityData = [];
            _activityData = settlement.Activities.Select(o => new ActivityData(o.Timestamp, o.Event, o.ClaimOrSettlementName ?? string.Empty, o.UserName, o.ClaimOrSettlementId, o.Id, o.JsonPayload)).ToArray();

            if (settlement.Workflow is not null)
            {
                _workflowState = new Enable.Design.Workflow.WorkflowProgressBar.WorkflowState(
                    settlement.Workflow.Steps.Select(s => ConvertWorkflowStep(settlement, s)).ToArray());
            }

            // Comments are sorted oldest first by CreatedAt before they reach the Comments panel.
            var comments = settlement.Comments
                .Select(o => new ClaimsManagement.Shared.Features.Manage.Shared.Comment(o.Id, o.CreatedAt, o.UserId, o.UserName, o.CommentText, o.CommentType, o.IsExternal))
                .OrderBy(o => o.CreatedAt)
                .ToList();

            var files = settlement.Files.Select(o => new ClaimsManagement.Shared.Features.Manage.Shared.File(o.Name, o.Bytes)).ToList();

            // Null agreements become an empty list. Payments below, by contrast, stay null when
            // the source is null.
            var settlementAgreements = settlement.Agreements != null
                ? settlement.Agreements
                    .Select(o => new Agreement(o.Id.ToString(), o.InternalId, o.Name, o.StartDate, o.EndDate,
                        o.Type, o.Value, o.AdjustmentValue, o.ErpColumnHeaderValues, o.SelectedTax, o.Category, null,
                        o.ExternalId)).ToList()
                : [];

            // Hidden attachments are left out of the model entirely.
            var attachments = settlement.Attachments
                .Where(a => !a.Hidden)
                .Select(a => new ClaimsManagement.Shared.Features.Manage.Shared.Attachment(a.Name, a.BlobIdentifier, a.Type, a.Hidden, a.RequestedAt, a.GeneratedAt, a.SizeInBytes))
                .ToList();

            var payments = settlement.Payments?.Select(p => new Payment(p.Id, p.Value, p.Reference, p.Date)).ToList();

            _tenantDetails = settlement.TenantDetails;
            // The constructor takes its arguments by position, so this order must match the
            // model's parameter list. The tenant id comes from ActiveTenant rather than from the
            // settlement.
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

            _settlementExists = true;
            _editContext = new EditContext(_settlement);
            _editContext.OnFieldChanged += HandleFieldChanged;
        }
    }
    

    /// <summary>
    /// A step with any approvers shows as Approved. Otherwise the current step shows as PendingEdit
    /// when the settlement is Queried and as Pending when it is not, and every other step shows as
    /// Unvisited. Each listed user is marked Approved when their id appears in the step's
    /// Approvers.
    /// </summary>
    private static Enable.Design.Workflow.WorkflowStep ConvertWorkflowStep(MappedClaimOrSettlement settlement, ClaimsManagement.Shared.Features.Manage.Shared.WorkflowStep step)
    {
        var name = step.Name;
        var state = step.Approvers.Any() ? Enable.Design.Workflow.WorkflowStepState.Approved : 
            step.Id == settlement.Workflow.CurrentStepId
                ? settlement.Status == ClaimStatus.Queried ? Enable.Design.Workflow.WorkflowStepState.PendingEdit : Enable.Design.Workflow.WorkflowStepState.Pending
                : Enable.Design.Workflow.WorkflowStepState.Unvisited;
         // Collaborator steps list their lead collaborators and all other steps list their group
         // users. This selection uses IsCollaboratorStep, whereas SetCurrentWorkflowStepApprovers
         // chooses by whether a group is present.
         var users = step.IsCollaboratorStep ? 
            step.LeadCollaborators : 
            step.WorkflowGroup.Users;
        return new Enable.Design.Workflow.WorkflowStep(name, state, users.Select(u =>
            new Enable.Design.Workflow.WorkflowStepUser(u.Name,
                step.Approvers.Contains(u.Id) ? WorkflowStepUserApprovalState.Approved : WorkflowStepUserApprovalState.NotApproved)));
    }

    private void HandleFieldChanged(object? sender, FieldChangedEventArgs e)
    {
    }

    /// <summary>
    /// Detaches the handler from the current EditContext, if one was ever created.
    /// </summary>
    public void Dispose()
    {
        if (_editContext is not null)
        {
            _editContext.OnFieldChanged -= HandleFieldChanged;
        }
    }

    private void NavigateToListing()
    {
        // The listing path is built from the active tenant's identifier.
        NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/settlements-listing");
    }
    
    /// <summary>
    /// Only opens the confirmation overlay; ApproveWorkflowStep sends the request.
    /// </summary>
    private void ApproveSettlement()
    {
        _isApproving = true;
    }

    private void ShowActivityLog()
    {
        _activityLogVisible = true;
    }

    private void ShowComments()
    {
        _activityLogVisible = false;
    }

    private void CancelApprove()
    {
        _isApproving = false;
    }

    /// <summary>
    /// Clicking again while querying leaves query mode. Entering query mode also switches to the
    /// comments panel, where the query is typed.
    /// </summary>
    private void QuerySettlement()
    {
        if (_isQuerying)
        {
            _isQuerying = false;
            return;
        }

        _isQuerying = true;
        _activityLogVisible = false;
    }

    /// <summary>
    /// A sent query leaves query mode; the reload shows the settlement as Queried.
    /// </summary>
    private async Task AfterQuery()
    {
        // Query mode is cleared before the reload so the Comments component receives IsQuerying as
        // false on the next render.
        _isQuerying = false;
        await GetSettlement.InvokeAsync();
    }

    /// <summary>
    /// The first placeholder names who holds the query: the trading partner when the current step
    /// is a collaborator step, otherwise the current step's name. The second placeholder is the
    /// name of the first workflow step.
    /// </summary>
    private string GetQueriedMessage()
    {
        var currentStep = _settlement.Workflow
            .Steps.First(s => s.Id == _settlement.Workflow.CurrentStepId);
        var step = _settlement.Workflow.Steps.First();
        var name = currentStep.IsCollaboratorStep ? _settlement.TradingPartnerName : currentStep.Name;

        return string.Format(ManageClaim.SettlementQueried, name, step.Name);
    }

    /// <summary>
    /// A later reload with a renamed settlement leaves the breadcrumb unchanged, because the
    /// _menuCrumbSet flag stops any further update.
    /// </summary>
    private void SetMenuCrumb(string settlementName)
    {
        if (_menuCrumbSet)
        {
            return;
        }

        BreadcrumbsState.SetCurrentPage(settlementName, Breadcrumbs.Settlements);
        _menuCrumbSet = true;
    }
}
