/*
 * Blazor panel for approving the current workflow step of a claim or settlement. On start it loads
 * lead collaborators and checks for a collaborator step, but only while the item is in Draft
 * status. The user can search that list and pick collaborators. Approval sends one of three
 * mediator requests, chosen by status and by the first workflow step's flags. It then shows a
 * success or error toast, has the parent reload the item and closes the panel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using ClaimsManagement.Shared;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Manage.Shared;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

[Authorize]
public partial class ApproveWorkflowPanel
{
    private bool _isLoading;
    private GetLeadCollaboratorsIfStepExistsRequest.CollaboratorModel[] _collaboratorModels = [];
    private List<GetLeadCollaboratorsIfStepExistsRequest.CollaboratorModel> _collaboratorsToAdd = [];
    private bool _workflowHasCollaboratorStep;
    /// <summary>
    /// Set before the first await, so a second click during an in-flight approval returns early
    /// instead of sending a duplicate request.
    /// </summary>
    private bool _isSubmittingApproval;
    private string _searchTerm = string.Empty;

    [Inject] private EnableToastService ToastService { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;
    [Parameter, EditorRequired] public ClaimOrSettlementModel ClaimOrSettlement { get; set; } = null!;
    [Parameter, EditorRequired] public bool ShowSettlementsInsteadOfClaims { get; set; }
    [Parameter, EditorRequired] public bool ShowModal { get; set; }
    [Parameter, EditorRequired] public bool IsSettlementsMode { get; set; }
    [Parameter, EditorRequired] public EventCallback PanelClosed { get; set; }
    [Parameter, EditorRequired] public EventCallback GetClaimOrSettlement { get; set; }
    /// <summary>
    /// Draft status decides both whether collaborators are fetched on start and which approval
    /// request is sent.
    /// </summary>
    private bool WorkflowHasNotStarted => ClaimOrSettlement.Status == ClaimsManagement.Shared.Features.Shared.ClaimStatus.Draft;

    private bool UserCanSelectCollaborators => WorkflowHasNotStarted && _workflowHasCollaboratorStep;

    private bool UserCannotStartWorkflow => !_collaboratorsToAdd.Any();

    private void SelectedCollaboratorsChanges(List<GetLeadCollaboratorsIfStepExistsRequest.CollaboratorModel> collaborators) =>
        _collaboratorsToAdd = collaborators;

    private async Task CloseWorkflowPanel() =>
        await PanelClosed.InvokeAsync();

    protected override async Task OnInitializedAsync()
    {
        // For a non-draft item nothing is fetched, so _workflowHasCollaboratorStep stays false and
        // collaborator selection is never offered.
        if (!WorkflowHasNotStarted)
        {
           return;
        }
        
        _isLoading = true;
        var response = await Mediator.Send(new GetLeadCollaboratorsIfStepExistsRequest(ClaimOrSettlement.Id, string.Empty));
        // A missing payload falls back to an empty list and "no collaborator step".
        _collaboratorModels = response.Payload?.Collaborators ?? [];
        _workflowHasCollaboratorStep = response.Payload?.HasCollaboratorStep ?? false;
        _isLoading = false;
    }

    private async Task ApproveWorkflowStep()
    {
        if (_isSubmittingApproval)
        {
            return;
        }

        // Selection is required only when a draft workflow has a collaborator step; other drafts
        // are approved with an empty array of user keys.
        if (UserCanSelectCollaborators && !_collaboratorsToAdd.Any())
        {
            ToastService.RaiseWarning(ManageClaim.SelectAtLeastOneCollaboratorMessage);
            return;
        }

        // True only when both flags are set on the first step; a null Workflow makes the pattern
        // fail, giving false.
        var shouldAutoFillApproval = ClaimOrSettlement.Workflow?.Steps.First() is
        {
            IsTradingPartnerStandingStep: true,
            WasAddedUsingClaimsCalculatedUpdater: true
        };

        Result<bool, string> response;
        _isSubmittingApproval = true;

        // Draft is checked first, so a draft whose first step matches the auto-fill flags still
        // gets the draft request.
        if (WorkflowHasNotStarted)
        {
            response = await Mediator.Send(new ApproveDraftWorkflowStepRequest(ClaimOrSettlement.Id, _collaboratorsToAdd.Select(c => c.UserKey).ToArray()));
        }
        else if (shouldAutoFillApproval)
        {
            response = await Mediator.Send(new ApproveOnHoldClaimOrSettlementRequest(ClaimOrSettlement.Id));
        }
        else
        {
            response = await Mediator.Send(new ApproveOpenWorkflowStepRequest(ClaimOrSettlement.Id));
        }

        if (response.IsSuccess)
        {
            ToastService.RaiseSuccess(IsSettlementsMode ? ManageClaim.SettlementApprovedSuccessMessage : ManageClaim.ClaimApprovedSuccessMessage);
        }
        else
        {
            ToastService.RaiseError(response.ErrorPayload);
        }

        // The parent reload runs after both success and failure, before the panel closes; the
        // submit guard is cleared last.
        await GetClaimOrSettlement.InvokeAsync();
        await CloseWorkflowPanel();
        _isSubmittingApproval = false;
    }

    private async Task SearchLeadCollaborators()
    {
        // Only the displayed list is replaced; collaborators already selected in
        // _collaboratorsToAdd are kept.
        var response = await Mediator.Send(new GetLeadCollaboratorsIfStepExistsRequest(ClaimOrSettlement.Id, _searchTerm));
        _collaboratorModels = response.Payload?.Collaborators ?? [];
    }
}
