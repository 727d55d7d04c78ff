/*
 * Lets a user edit an agreement's ERP column values and pick a tax, then saves both through the
 * mediator. On initialization it builds the column-value dictionary and the tax dropdown options,
 * and wraps them in one request model held in _columnHeaderRequest. Input handlers change that
 * model in place. Saving sends it as a SaveClaimAgreementDetailsRequest; on success it raises a
 * toast, passes the model to AgreementDetailsUpdated, then invokes PanelClosed with the agreement
 * id.
 */
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared.Features.Manage.ManageClaim.ClaimAgreementDetails;
using MediatR;
using CategoryLabels = ClaimsManagement.Languages.General.General;
using PageLabels = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;
using Agreement = ClaimsManagement.Shared.Features.Manage.Shared.Agreement;
namespace ClaimsManagement.Client.Features.Manage.ManageClaim.ClaimAgreementDetails
{
    [Authorize]
    public partial class ClaimAgreementModal : ComponentBase
    {
        [Inject] private EnableToastService ToastService { get; set; }
        [Inject] private IMediator Mediator { get; set; }

        [Parameter] [EditorRequired] public Agreement Agreement { get; set; }
        [Parameter] [EditorRequired] public TenantDetails TenantDetails { get; set; }
        [Parameter] [EditorRequired] public bool OpenModal { get; set; }
        [Parameter] [EditorRequired] public bool ClaimIsEditable { get; set; }
        [Parameter] [EditorRequired] public bool EnableConfigurableErpColumnsFunctionality { get; set; }
        [Parameter] [EditorRequired] public bool CategoriesEnabled { get; set; }
        [Parameter] [EditorRequired] public bool ShowInvoicesEnabled { get; set; }
        [Parameter] [EditorRequired] public PermissionType UserPermissionType { get; set; }
        [Parameter] [EditorRequired] public Guid ClaimId { get; set; }
        [Parameter] [EditorRequired] public Guid TradingPartnerId { get; set; }
        [Parameter] [EditorRequired] public EventCallback<string> PanelClosed { get; set; }
        [Parameter] [EditorRequired] public EventCallback<ClaimAgreementDetailsModel> AgreementDetailsUpdated { get; set; }

        private Dictionary<string, SelectedTax> _taxesToShow = new();
        private ClaimAgreementDetailsModel? _columnHeaderRequest = null;
        private bool _isSaving = false;
        /// <summary>
        /// A fresh GUID string per component instance keys the "none" tax option, so it is unlikely
        /// to clash with a real tax code key.
        /// </summary>
        private readonly string _defaultTax = Guid.NewGuid().ToString();
        private string? _selectedTax;
        private string SaveMessage => _isSaving ? CategoryLabels.Saving : CategoryLabels.Save;

        protected override void OnInitialized()
        {
            var columnHeaderKvps = GetColumnHeadersToShow();
            DetermineTaxesToShowAndDefault();
            
            // The tax is left null here and is only filled from _selectedTax when saving.
            _columnHeaderRequest = new ClaimAgreementDetailsModel(ClaimId, Agreement.Id, columnHeaderKvps, null);
        }

        private Dictionary<string, string> GetColumnHeadersToShow()
        {
            var columnHeaders = new Dictionary<string, string>();
            if (TenantDetails.AdditionalErpOutputColumns != null && TenantDetails.AdditionalErpOutputColumns.Any())
            {
                if (ClaimIsEditable)
                {
                    // Configure a dictionary with the valid columnHeaders (from tenant project settings),
                    // to send to the server for saving.
                    foreach (var columnHeader in TenantDetails.AdditionalErpOutputColumns)
                    {
                        // TryGetValue leaves columnValue null when the agreement has no value, and
                        // that becomes an empty string, so every tenant column gets an entry;
                        // tenant columns [A, B] with agreement values {A: "x"} give {A: "x", B:
                        // ""}, and agreement keys absent from tenant settings are dropped.
                        Agreement.ErpColumnHeaderValues.TryGetValue(columnHeader, out var columnValue);
                        columnHeaders.Add(columnHeader, columnValue ?? string.Empty);
                    }
                }
                else
                {
                    // When the claim is not editable, the agreement's own dictionary object is
                    // used as is, including any keys the tenant no longer lists.
                    columnHeaders = Agreement.ErpColumnHeaderValues;
                }
            }

            return columnHeaders;
        }

        private void DetermineTaxesToShowAndDefault()
        {
            // With no tenant tax values, _taxesToShow stays empty and _selectedTax stays null, so
            // a save sends no tax.
            if (TenantDetails.TaxValues == null)
            {
                return;
            }

            // A default tax option without any rate.
            _taxesToShow = new Dictionary<string, SelectedTax> { { _defaultTax, new SelectedTax(CategoryLabels.None, 0) } };

            // If the agreement already has a saved tax lets select it by default
            if (Agreement.SelectedTax != null)
            {
                // The saved tax is keyed by its Code, which is the same key space as
                // TenantDetails.TaxValues, so the later filter can skip it.
                var kvp = new KeyValuePair<string, SelectedTax>(Agreement.SelectedTax.Code, Agreement.SelectedTax);
                _taxesToShow.Add(kvp.Key, kvp.Value);
                _selectedTax = kvp.Key;
            }
            else
            {
                // The dictionary holds only the default entry at this point, so Single() selects
                // the "none" option.
                _selectedTax = _taxesToShow.Single().Key;
            }
                

            // Lets extract all other preconfigured taxes into an entirely new dictionary
            // and add them upon the default tax
            var otherTaxes = TenantDetails.TaxValues
                .Where(taxValue => !_taxesToShow.ContainsKey(taxValue.Key))
                .ToDictionary(
                    taxValue => taxValue.Key,
                    taxValue => new SelectedTax(taxValue.Key, taxValue.Value));

            // Now lets insert additional pre-configured taxes into the overall dictionary of
            // taxes to display in the drop down control.
            foreach (var taxValue in otherTaxes)
            {
                // otherTaxes excludes keys already present, which keeps Add from throwing on a
                // duplicate; with TaxValues {VAT: 20, GST: 5} and a saved VAT tax, only GST is
                // appended.
                _taxesToShow.Add(taxValue.Key, taxValue.Value);
            }
        }

        private async Task SaveClaimAgreementDetails()
        {
            if (_columnHeaderRequest == null)
            {
                return;
            }
            // The change handler warns about values over 100 characters but still stores them, so
            // this check is what blocks the save, silently.
            if (_columnHeaderRequest.ErpColumnValues.Any(v => v.Value.Length > 100))
            {
                return;
            }

            _isSaving = true;
            // Null or the default key means no tax; a key missing from _taxesToShow also ends up
            // as null.
            if (_selectedTax != null && _selectedTax != _defaultTax)
            {
                _columnHeaderRequest.SelectedTax = _taxesToShow.TryGetValue(_selectedTax, out var selectedTax) ? selectedTax : null;
            }
            else
            {
                _columnHeaderRequest.SelectedTax = null;
            }

            var detailsRequest = new SaveClaimAgreementDetailsRequest(_columnHeaderRequest);
            var result = await Mediator.Send(detailsRequest);
            if (result.IsSuccess)
            {
                ToastService.RaiseSuccess(PageLabels.AgreementsDetailsHaveBeenSaved);
                // The flag is reset before the callbacks so the button label returns to Save even
                // though the panel then closes.
                _isSaving = false;
                await AgreementDetailsUpdated.InvokeAsync(_columnHeaderRequest);
                await CloseModalPanel();
            }
            else
            {
                ToastService.RaiseError(PageLabels.AgreementsDetailsSaveFailedMessage);
                _isSaving = false;
            }
        }

        private void HandleErpColumnValueChange(ChangeEventArgs e, string columnHeaderKey)
        {
            if (e.Value?.ToString() == null || _columnHeaderRequest == null)
            {
                return;
            }

            // Length is measured after trimming, so a value that is 100 characters once
            // surrounding spaces are removed raises no warning.
            if (e.Value.ToString()!.Trim().Length > 100)
            {
                // Warn about field input length greater than 100
                ToastService.RaiseWarning(PageLabels.HeaderValueMustBeShorterThan100);
            }

            // The indexer adds the key if it is absent and stores the trimmed text.
            _columnHeaderRequest.ErpColumnValues[columnHeaderKey] = e.Value.ToString()!.Trim();
        }

        private async Task CloseModalPanel()
        {
            await PanelClosed.InvokeAsync(Agreement.Id);
        }

    }
}
