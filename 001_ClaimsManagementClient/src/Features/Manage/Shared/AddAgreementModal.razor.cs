/*
 * Backs a modal where the user searches for agreements and picks some to add. The parent runs the
 * search when SearchAgreementsToAdd fires and passes the results back in ValidAgreementsToAdd. The
 * component keeps the current selection and hands it back through PanelClosed on confirm. Cancel
 * sends a null collection instead, so the parent can tell the two outcomes apart.
 * IsSettlementsMode switches the message texts between settlement and claim wording.
 */
using ClaimsManagement.Client.Extensions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using Enable.EnumDisplayName;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MediatR;
using Enable.Design.Grids.Listing;
using ClaimsManagement.Languages.General;
using Enable.Design.Grids.Shared;
using Enable.Design.Modal;

namespace ClaimsManagement.Client.Features.Manage.Shared
{
    using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

    [Authorize]
    public partial class AddAgreementModal
    {
        [Parameter, EditorRequired]
        public bool ShowSettlementsInsteadOfClaims { get; set; }

        [Parameter, EditorRequired]
        public EventCallback<string> SearchAgreementsToAdd { get; set; }

        [Parameter, EditorRequired]
        public ICollection<Agreement> ValidAgreementsToAdd { get; set; } = Array.Empty<Agreement>();

        [Parameter, EditorRequired]
        public EventCallback<ICollection<Agreement>> PanelClosed { get; set; }

        [Parameter, EditorRequired]
        public bool OpenModal { get; set; }

        [Parameter, EditorRequired]
        public bool IsSettlementsMode { get; set; }

        [Inject] private IMediator Mediator { get; set; } = null!;

        private string SettlementOrClaimText => IsSettlementsMode ? ManageClaim.AddAgreementsToSettlementModalMessage : ManageClaim.AddAgreementsToClaimModalMessage;
        private string NoAgreementsFoundText => IsSettlementsMode ? ManageClaim.NoAgreementsForSettlement : ManageClaim.NoAgreementsForClaim;

        private string _searchTerm = string.Empty;

        /// <summary>
        /// Replaced wholesale on each change, so it holds the latest reported selection rather than
        /// accumulating. It starts empty, so confirming with nothing picked returns an empty list.
        /// </summary>
        List<Agreement> _selectedAgreementsToAdd = new List<Agreement>();

        private void SelectedAgreementsChanges(List<Agreement> agreements)
        {
            _selectedAgreementsToAdd = agreements;
        }

        private void ConfirmSelectedAgreements()
        {
            // The HasDelegate check skips the call when the parent bound no handler.
            if (PanelClosed.HasDelegate)
                PanelClosed.InvokeAsync(_selectedAgreementsToAdd);
        }

        private void Cancel()
        {
            // The no-argument InvokeAsync passes default, so the parent receives null rather than
            // a collection.
            if (PanelClosed.HasDelegate)
                PanelClosed.InvokeAsync();
        }

        private void SearchAgreements()
        {
            // Blank or whitespace-only terms never reach the parent, so the current results stay
            // unchanged.
            if (string.IsNullOrWhiteSpace(_searchTerm))
                return;
            if (SearchAgreementsToAdd.HasDelegate)
                SearchAgreementsToAdd.InvokeAsync(_searchTerm);
        }
    }
}
