/*
 * Backs a modal that edits a settlement agreement's additional ERP column values and its selected
 * tax. On initialisation it builds the column map and the tax choices from the tenant and
 * agreement parameters, then wraps the column map in a details model. Input changes write trimmed
 * values into that model. Saving sends the model through MediatR. On success it passes the model
 * to the parent and raises PanelClosed with the agreement id; on failure it shows an error toast
 * and leaves the modal open.
 */
using Blazored.FluentValidation;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement.SettlementAgreementDetails;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Enable.Design.Modal;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Languages.Features.ManageClaim;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement.SettlementAgreementDetails;

using ManageClaim = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

[Authorize]
public partial class SettlementAgreementModal
{
    /// <summary>
    /// Built once in OnInitialized. The save and input handlers return early while it is null.
    /// </summary>
    private SettlementAgreementDetailsModel? _columnHeaderRequest;

    [Parameter, EditorRequired]
    public Agreement Agreement { get; set; } = null!;

    [Parameter, EditorRequired]
    public TenantDetails TenantDetails { get; set; } = null!;

    [Parameter, EditorRequired]
    public bool OpenModal { get; set; }

    [Parameter, EditorRequired]
    public bool SettlementIsEditable { get; set; }

    [Parameter, EditorRequired]
    public bool EnableConfigurableErpColumnsFunctionality { get; set; }

    [Parameter, EditorRequired]
    public bool CategoriesEnabled { get; set; }

    [Parameter, EditorRequired]
    public bool ShowInvoicesEnabled { get; set; }

    [Parameter, EditorRequired]
    public PermissionType UserPermissionType { get; set; }

    [Parameter, EditorRequired]
    public Guid SettlementId { get; set; }

    [Parameter, EditorRequired]
    public Guid TradingPartnerId { get; set; }

    [Parameter, EditorRequired]
    public EventCallback<string> PanelClosed { get; set; }

    [Parameter, EditorRequired]
    public EventCallback<SettlementAgreementDetailsModel> AgreementDetailsUpdated { get; set; }

    private string SaveMessage => _isSaving ? General.Saving : General.Save;

    private bool _isSaving;

    private Dictionary<string, SelectedTax> _taxesToShow = new();
    private string? _selectedTax;
    /// <summary>
    /// A fresh GUID string used as the key for the "None" choice, unlikely to equal a real tax
    /// code. At save, this key is turned into no tax.
    /// </summary>
    private readonly string _defaultTax = Guid.NewGuid().ToString();

    [Inject]
    private EnableToastService ToastService { get; set; } = null!;

    [Inject]
    private IMediator Mediator { get; set; } = null!;


    /// <summary>
    /// Agreement and TenantDetails are dereferenced without null checks, so both parameters must be
    /// set. The model starts with no selected tax; the tax is filled in only at save.
    /// </summary>
    protected override void OnInitialized()
    {
        var columnHeadersToShow = GetColumnHeadersToShow();

        DetermineTaxesToShowAndDefault();

        _columnHeaderRequest = new SettlementAgreementDetailsModel(SettlementId, Agreement.Id,  columnHeadersToShow, null);
    }

    private Dictionary<string, string> GetColumnHeadersToShow()
    {
        Dictionary<string, string> columnsHeaders = new();

        // With no tenant columns the map stays empty, even if the agreement has stored values.
        if (TenantDetails.AdditionalErpOutputColumns == null || !TenantDetails.AdditionalErpOutputColumns.Any())
        {
            return columnsHeaders;
        }

        // One entry per tenant column, using the stored value or an empty string. Stored values
        // for columns outside the tenant list are left out. A duplicate column name would make Add
        // throw.
        if (SettlementIsEditable)
        {
            foreach (var columnHeader in TenantDetails.AdditionalErpOutputColumns)
            {
                Agreement.ErpColumnHeaderValues.TryGetValue(columnHeader, out var headerValue);
                columnsHeaders.Add(columnHeader, headerValue ?? string.Empty);
            }
        }
        else
        {
             // Read-only case: the agreement's own dictionary object is returned, not a new one.
             columnsHeaders = Agreement.ErpColumnHeaderValues;
        }

        return columnsHeaders;
    }

    private void DetermineTaxesToShowAndDefault()
    {
        if (TenantDetails.TaxValues == null)
        {
            return;
        }

        _taxesToShow = new()
        {
            {_defaultTax , new SelectedTax(General.None, 0)}
        };

        if (Agreement.SelectedTax != null)
        {
            var agreementSelectedTax = new KeyValuePair<string, SelectedTax>(Agreement.SelectedTax.Code, Agreement.SelectedTax);
            _taxesToShow.Add(agreementSelectedTax.Key, agreementSelectedTax.Value);
            _selectedTax = agreementSelectedTax.Key;
        }
        else
        {
            // Only the None entry exists at this point, so Single returns its key.
            _selectedTax = _taxesToShow.Single().Key;
        }

        // Tenant taxes whose key is already present are skipped. For example, with agreement tax
        // code "A" and tenant keys "A" and "B", only "B" is added, and "A" keeps the agreement's
        // SelectedTax object.
        var tenantTaxesToShow = TenantDetails.TaxValues
            .Where(taxValue => !_taxesToShow.ContainsKey(taxValue.Key))
            .ToList();

        foreach (var taxValue in tenantTaxesToShow)
        {
            _taxesToShow.Add(taxValue.Key, new SelectedTax(taxValue.Key, taxValue.Value));
        }
    }

    private async Task SaveSettlementAgreementDetails()
    {
        if (_columnHeaderRequest == null)
        {
            return;
        }

        // A stored value longer than 100 characters stops the save silently, before _isSaving is
        // set. The warning was already shown when the value was entered.
        if(_columnHeaderRequest.ErpColumnValues.Any(v => v.Value.Length > 100))
        {
            return;
        }

        _isSaving = true;

        // Gives null when nothing is selected, when None is selected, or when the key is missing
        // from _taxesToShow. Otherwise it gives the SelectedTax for the chosen key.
        _columnHeaderRequest.SelectedTax = _selectedTax != null && _selectedTax != _defaultTax && _taxesToShow.TryGetValue(_selectedTax, out var selectedTax) ? selectedTax : null;

        var result = await Mediator.Send(new SaveSettlementAgreementDetailsRequest(_columnHeaderRequest));

        if (result.IsSuccess)
        {
            ToastService.RaiseSuccess(ManageClaim.AgreementsDetailsHaveBeenSaved);
            // Cleared before the awaited callbacks, so SaveMessage switches back from the saving
            // text.
            _isSaving = false;

            await AgreementDetailsUpdated.InvokeAsync(_columnHeaderRequest);
            await CloseModalPanel();
            return;
        }

        ToastService.RaiseError(ManageClaim.AgreementsDetailsSaveFailedMessage);
        _isSaving = false;
    }

    private void HandleErpColumnValueChange(ChangeEventArgs e, string columnHeaderKey)
    {
        if (e.Value?.ToString() == null || _columnHeaderRequest == null)
        {
            return;
        }

        // The length check uses the trimmed text. A value of 101 characters warns here but is
        // still stored below, and the save then refuses it.
        if (e.Value.ToString()!.Trim().Length > 100)
        {
            ToastService.RaiseWarning(ManageClaim.HeaderValueMustBeShorterThan100);
        }

        // The indexer also adds a key that is not yet in the map.
        _columnHeaderRequest.ErpColumnValues[columnHeaderKey] = e.Value.ToString()!.Trim();
    }

    private async Task CloseModalPanel()
    {
        await PanelClosed.InvokeAsync(Agreement.Id);
    }
}
