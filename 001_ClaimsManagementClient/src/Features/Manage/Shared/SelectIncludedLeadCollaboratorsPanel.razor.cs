/*
 * Shows a Blazor panel that loads the lead collaborators for one claim or settlement, lets the
 * user pick some, and saves the picked user keys through MediatR. On start it fetches the list
 * with an empty search term and pre-selects the entries already marked selected. A search replaces
 * only the displayed list, not the picks. Saving needs at least one pick and shows a toast for the
 * outcome. It then asks the parent to reload and closes through the parent's callback.
 */
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Manage.Shared
{
    using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

    [Authorize]
    public partial class SelectIncludedLeadCollaboratorsPanel : ComponentBase
    {
        [Parameter, EditorRequired] public ClaimOrSettlementModel ClaimOrSettlement { get; set; }
        [Parameter, EditorRequired] public bool ShowSettlementsInsteadOfClaims { get; set; }
        [Parameter, EditorRequired] public bool ShowModal { get; set; }
        [Parameter, EditorRequired] public EventCallback PanelClosed { get; set; }
        [Parameter, EditorRequired] public EventCallback GetClaimOrSettlement { get; set; }
        [Parameter, EditorRequired] public bool IsSettlementsMode { get; set; }


        [Inject] private EnableToastService ToastService { get; set; } = null!;
        [Inject] private IMediator Mediator { get; set; } = null!;

        /// <summary>
        /// These are the candidates on display. Each fetch replaces them, and a null payload
        /// becomes an empty array.
        /// </summary>
        private GetLeadCollaboratorsRequest.CollaboratorModel[] _collaboratorModels =
            Array.Empty<GetLeadCollaboratorsRequest.CollaboratorModel>();

        /// <summary>
        /// These are the picks that get saved. They are held apart from _collaboratorModels, so
        /// running a new search does not drop them.
        /// </summary>
        private List<GetLeadCollaboratorsRequest.CollaboratorModel> _collaboratorsToAdd =
            new List<GetLeadCollaboratorsRequest.CollaboratorModel>();

        private bool _isLoading;
        private string _searchTerm = string.Empty;

        private bool UserCannotStartWorkflow => _collaboratorsToAdd.Any() == false;

        private void SelectedCollaboratorsChanges(List<GetLeadCollaboratorsRequest.CollaboratorModel> collaborators)
        {
            // Each passed item is flagged as selected before the list is stored as the current
            // picks.
            collaborators.ForEach(c => c.IsSelected = true);
            _collaboratorsToAdd = collaborators;
        }

        private async Task ClosePanel()
        {
            await PanelClosed.InvokeAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            _isLoading = true;

            var result =
                await Mediator.Send(new GetLeadCollaboratorsRequest(ClaimOrSettlement.Id, string.Empty));
            _collaboratorModels = result.Payload ?? Array.Empty<GetLeadCollaboratorsRequest.CollaboratorModel>();

            // The picks start from the items the server returns as already selected, so existing
            // leads stay chosen unless the user deselects them.
            _collaboratorsToAdd = _collaboratorModels.Where(c => c.IsSelected).ToList();

            _isLoading = false;
        }

        private async Task UpdateLeadCollaborators()
        {
            // With no picks the save is refused with a warning, and the panel stays open.
            if (UserCannotStartWorkflow)
            {
                ToastService.RaiseWarning(
                    ManageClaim.SelectAtLeastOneCollaboratorMessage);
                return;
            }

            var result = await Mediator.Send(
                new SaveLeadCollaboratorsOnClaimOrSettlementRequest(
                    ClaimOrSettlement.Id, _collaboratorsToAdd.Select(c => c.UserKey).ToArray()));

            if (result.IsSuccess)
            {
                ToastService.RaiseSuccess(ManageClaim.CollaboratorsSuccessfullyUpdated);
            }
            else
            {
                ToastService.RaiseError(ManageClaim.CollaboratorUpdateErrorMessage);
            }

            // This runs on both success and failure, so the parent reloads the record before the
            // panel closes.
            await GetClaimOrSettlement.InvokeAsync();
            await ClosePanel();
        }

        private async Task SearchLeadCollaborators()
        {
            // The search reuses the initial request and passes the current search term in place of
            // the empty string.
            var result =
                await Mediator.Send(new GetLeadCollaboratorsRequest(ClaimOrSettlement.Id, _searchTerm));
            _collaboratorModels = result.Payload ?? Array.Empty<GetLeadCollaboratorsRequest.CollaboratorModel>();
        }
    }
}
