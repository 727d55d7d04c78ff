/*
 * Renders an agreement picker for one trading partner: a multi-select auto-fill dropdown plus a
 * modal grid for choosing agreements in bulk. Agreements are fetched through the mediator whenever
 * the partner changes or a search term is typed in either control. The first successful load for a
 * partner is kept as the initial list, which is reported to the parent and used to map dropdown
 * selections back to full agreement rows. The modal edits a separate working selection that
 * replaces the dropdown selection only when Confirm is pressed; Cancel rebuilds it from the
 * dropdown selection.
 */
using System.Linq.Expressions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Languages.Features.GenerateClaim;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Generate.Shared;
using ClaimsManagement.Shared.Features.Generate.Shared.AgreementPicker;
using Enable.Design.Forms;
using Enable.Design.Grids.Listing;
using Enable.Design.Grids.Shared;
using Enable.Design.Modal;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ClaimsManagement.Client.Features.Generate.Shared.AgreementPicker;

using GenerateClaim = ClaimsManagement.Languages.Features.GenerateClaim.GenerateClaim;

/// <summary>
/// A component that allows users to select agreements.
/// </summary>
[Authorize]
public class AgreementPicker : ComponentBase
{
    /// <summary>
    /// Supplied by an ancestor cascading value; BuildRenderTree renders nothing while it is still
    /// null.
    /// </summary>
    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; } = null!;

    /// <summary>
    /// A null partner disables the dropdown and clears its items; a changed partner resets the
    /// selections and triggers a fresh unfiltered search.
    /// </summary>
    [Parameter][EditorRequired] public Guid? TradingPartnerId { get; set; }
    /// <summary>
    /// Passed unchanged into each agreement search request.
    /// </summary>
    [Parameter][EditorRequired] public bool IsClaims { get; set; }

    /// <summary>
    /// The callback to invoke when all the agreements are cleared.
    /// </summary>
    [Parameter] public EventCallback OnAgreementsCleared { get; set; }

    /// <summary>
    /// The callback to invoke when multiple agreements are selected.
    /// </summary>
    [Parameter] public EventCallback<string[]> OnMultipleAgreementsSelected { get; set; }

    /// <summary>
    /// The callback to invoke when the list of agreements has been updated.
    /// </summary>
    [Parameter] public EventCallback<Agreement[]> InitialAgreementsChanged { get; set; }

    [Inject] private EnableToastService ToastService { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;

    /// <summary>
    /// Dropdown items: the current selection first, followed by search results that are not already
    /// selected.
    /// </summary>
    private AutoFillSearch.DropdownItem[] _agreements = Array.Empty<AutoFillSearch.DropdownItem>();
    /// <summary>
    /// Rows from the latest successful search, shown in the modal grid; typing a term replaces them
    /// with the filtered results.
    /// </summary>
    private Agreement[] _agreementsWithData = Array.Empty<Agreement>();
    /// <summary>
    /// The committed selection, shared by the dropdown and the parent callbacks.
    /// </summary>
    private AutoFillSearch.DropdownItem[] _selectedAgreements = Array.Empty<AutoFillSearch.DropdownItem>();
    /// <summary>
    /// The modal's working selection, copied into _selectedAgreements only by
    /// ConfirmSelectedAgreements.
    /// </summary>
    private List<Agreement> _agreementsSelectedInPanel = new();
    /// <summary>
    /// Payload of the first successful search after a partner change; later filtered searches leave
    /// it as it is.
    /// </summary>
    private Agreement[] _initialAgreements = Array.Empty<Agreement>();
    private string _searchTerm = string.Empty;

    /// <summary>
    /// Captured during rendering so OnParametersSetAsync can reset the dropdown's own state when
    /// the partner changes.
    /// </summary>
    private AutoFillSearch? _autoFillSearch;
    /// <summary>
    /// Partner for which agreements were last loaded successfully; comparing it with
    /// TradingPartnerId is how a partner change is detected.
    /// </summary>
    private Guid? _tradingPartnerId;
    private bool _agreementsModalIsVisible;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ActiveTenant is null)
        {
            return;
        }

        // Sequence numbers are fixed literals so Blazor's diff can match each frame to the same
        // frame on the previous render.
        builder.OpenComponent<AutoFillSearch>(0);
        builder.AddComponentParameter(1, "Disabled", !TradingPartnerId.HasValue);
        builder.AddComponentParameter(2, "Items", _agreements);
        builder.AddComponentParameter(3, "ShowViewMore", true);
        builder.AddComponentParameter(4, "IsMultiSelect", true);
        builder.AddComponentParameter(5, "SearchTermChanged", EventCallback.Factory.Create<string>(this, SearchForAgreements));
        builder.AddComponentParameter(6, "SingleItemSelected", EventCallback.Factory.Create<AutoFillSearch.DropdownItem>(this, HandleAgreementSelection));
        builder.AddComponentParameter(7, "MultipleItemsSelected", EventCallback.Factory.Create<AutoFillSearch.DropdownItem[]>(this, HandleMultipleAgreementsSelection));
        builder.AddComponentParameter(8, "ItemsCleared", EventCallback.Factory.Create(this, HandleAgreementsCleared));
        builder.AddComponentParameter(9, "ViewMoreClicked", EventCallback.Factory.Create(this, ShowAgreementsModal));
        builder.AddComponentParameter(10, "SelectedItems", _selectedAgreements);
        builder.AddComponentParameter(11, "Id", "agreement-name");
        builder.AddComponentParameter(12, "Appearance", "square");
        builder.AddComponentReferenceCapture(13, component => _autoFillSearch = (AutoFillSearch)component);
        builder.CloseComponent();

        // Clicking outside does not close the modal, so it closes only through the Confirm or
        // Cancel buttons or the modal's own OpenChanged, which keeps _agreementsModalIsVisible in
        // sync.
        builder.OpenComponent<Modal>(14);
        builder.AddComponentParameter(15, "DisableClickOutside", true);
        builder.AddComponentParameter(16, "Open", _agreementsModalIsVisible);
        builder.AddComponentParameter(17, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _agreementsModalIsVisible = value));
        builder.AddComponentParameter(18, "BodyContent", (RenderFragment)BuildAgreementsModalBody);
        builder.AddComponentParameter(19, "ControlRegionContent", (RenderFragment)BuildAgreementsModalControls);
        builder.CloseComponent();
    }

    private void BuildAgreementsModalBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h2");
        builder.AddContent(1, General.Agreements);
        builder.CloseElement();
        builder.AddMarkupContent(2, "\n");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "id", "add-agreement-modal-content");
        builder.OpenComponent<Listing<Agreement>>(5);
        // The array is passed as ICollection<Agreement>, which arrays implement, so the grid shows
        // the latest search results without copying them.
        builder.AddComponentParameter(6, "Items", (ICollection<Agreement>)_agreementsWithData);
        builder.AddComponentParameter(7, "SelectableRows", true);
        builder.AddComponentParameter(8, "SelectedItems", _agreementsSelectedInPanel);
        builder.AddComponentParameter(9, "TableClass", "eds-table w-[calc(100%+4rem)]");
        builder.AddComponentParameter(10, "DivContainingTableClass", "mb-8");
        builder.AddComponentParameter(11, "SelectedItemsChanged", EventCallback.Factory.Create<List<Agreement>>(this, SelectedAgreementsChanges));
        builder.AddComponentParameter(12, "NoItemsText", GenerateClaim.NoAgreementsMessage);
        builder.AddComponentParameter(13, "LeftAlignSelectedCount", true);
        // A search typed in the grid goes through the same search as the dropdown, so it refreshes
        // both the grid rows and the dropdown items.
        builder.AddComponentParameter(14, "Sortable", true);
        builder.AddComponentParameter(15, "SearchTerm", _searchTerm);
        builder.AddComponentParameter(16, "SearchTermChanged", EventCallback.Factory.Create<string>(this, async value =>
        {
            _searchTerm = value;
            await SearchAgreements();
        }));
        builder.AddComponentParameter(17, "Columns", (RenderFragment)BuildAgreementColumns);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Static because the columns read only the row passed to them and no component state.
    /// </summary>
    private static void BuildAgreementColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListingColumn<Agreement>>(0);
        builder.AddComponentParameter(1, "class", "fs-exclude");
        builder.AddComponentParameter(2, "Field", (Expression<Func<Agreement, object>>)(a => a.Name));
        builder.AddComponentParameter(3, "Title", General.Name);
        builder.AddComponentParameter(4, "Alignment", Alignment.Left);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n");

        builder.OpenComponent<ListingColumn<Agreement>>(6);
        // The column value is the display-name text; ChildContent below draws that same name as a
        // coloured pill.
        builder.AddComponentParameter(7, "Field", (Expression<Func<Agreement, object>>)(a => a.AgreementType.GetDisplayName()));
        builder.AddComponentParameter(8, "Title", General.AgreementType);
        builder.AddComponentParameter(9, "Alignment", Alignment.Left);
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment<Agreement>)BuildAgreementTypePill);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n");

        builder.OpenComponent<ListingColumn<Agreement>>(12);
        builder.AddComponentParameter(13, "Field", (Expression<Func<Agreement, object>>)(a => a.CurrencyCode));
        builder.AddComponentParameter(14, "Title", General.Currency);
        builder.AddComponentParameter(15, "Alignment", Alignment.Left);
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n");

        builder.OpenComponent<ListingColumn<Agreement>>(17);
        builder.AddComponentParameter(18, "Field", (Expression<Func<Agreement, object>>)(a => a.StartDate));
        builder.AddComponentParameter(19, "Title", General.StartDate);
        // Shows an abbreviated month name, an unpadded day and a four-digit year.
        builder.AddComponentParameter(20, "DateFormat", "MMM d, yyyy");
        builder.AddComponentParameter(21, "Alignment", Alignment.Left);
        builder.CloseComponent();
        builder.AddMarkupContent(22, "\n");

        builder.OpenComponent<ListingColumn<Agreement>>(23);
        builder.AddComponentParameter(24, "Field", (Expression<Func<Agreement, object>>)(a => a.EndDate));
        builder.AddComponentParameter(25, "Title", General.EndDate);
        builder.AddComponentParameter(26, "DateFormat", "MMM d, yyyy");
        builder.AddComponentParameter(27, "Alignment", Alignment.Left);
        builder.CloseComponent();
    }

    /// <summary>
    /// The same display name fills both the plural and singular text, so the pill reads the same
    /// for any count; the colour helper is called with true for the number background and with
    /// false for the pill background.
    /// </summary>
    private static RenderFragment BuildAgreementTypePill(Agreement agreement) => builder =>
    {
        var agreementTypeName = agreement.AgreementType.GetDisplayName();

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "block");
        builder.OpenComponent<InformationPill>(2);
        builder.AddComponentParameter(3, "Text", agreementTypeName);
        builder.AddComponentParameter(4, "TextSingular", agreementTypeName);
        builder.AddComponentParameter(5, "NumberBackgroundColourClass", AgreementTypeColourHelper.GetAgreementTypePillColour(agreement.AgreementType, true));
        builder.AddComponentParameter(6, "PillBackgroundColourClass", AgreementTypeColourHelper.GetAgreementTypePillColour(agreement.AgreementType, false));
        builder.CloseComponent();
        builder.CloseElement();
    };

    private void BuildAgreementsModalControls(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "px-8");

        // type="button" stops either button from submitting a form that encloses the component.
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "eds-button eds-button--prominent pl-8");
        builder.AddAttribute(4, "id", "save-agreement-details-button");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmSelectedAgreements));
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "aria-label", General.Confirm);
        builder.AddContent(8, General.Confirm);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n");

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "eds-button ml-2");
        builder.AddAttribute(12, "id", "cancel-erp-button");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelChangesAndCloseAgreementsModal));
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "aria-label", General.Cancel);
        builder.AddContent(16, General.Cancel);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Clearing _tradingPartnerId means choosing the same partner again counts as a change and
        // reloads its agreements.
        if (TradingPartnerId is null)
        {
            _agreements = Array.Empty<AutoFillSearch.DropdownItem>();
            _selectedAgreements = Array.Empty<AutoFillSearch.DropdownItem>();
            _tradingPartnerId = null;
        }
        else if (_tradingPartnerId != TradingPartnerId)
        {
            _selectedAgreements = Array.Empty<AutoFillSearch.DropdownItem>();
            _agreementsSelectedInPanel = new List<Agreement>();
            // Clears the dropdown's own state too, so nothing chosen for the previous partner
            // remains.
            _autoFillSearch?.Reset();

            await SearchForAgreements(string.Empty);
        }
    }

    private async Task SearchAgreements() => await SearchForAgreements(_searchTerm);

    private async Task SearchForAgreements(string search)
    {
        if (!TradingPartnerId.HasValue)
        {
            return;
        }

        _searchTerm = search;

        // Searches the current parameter value, not the cached _tradingPartnerId.
        var request = new GetSearchableTradingPartnerAgreementsRequest(TradingPartnerId.Value, search, IsClaims);
        var result = await Mediator.Send(request);

        if (result.IsSuccess)
        {
            // Must run before the items are built, so the initial list and the parent notification
            // happen once per partner change.
            await UpdateCachedValuesIfTradingPartnerChanged(result);

            // Results already selected are dropped here so they are not listed twice, because the
            // next line puts the selection at the front.
            var possibleNotSelectedAgreements = result.Payload
                .Select(r => new AutoFillSearch.DropdownItem(r.Id.ToString(), r.Name))
                .ToArray()
                .Except(_selectedAgreements);

            _agreementsWithData = result.Payload;
            _agreements = _selectedAgreements.Concat(possibleNotSelectedAgreements).ToArray();
        }
        else
        {
            // Clears cached data only when the failure is for a new partner; a failed search for
            // the same partner keeps the earlier lists.
            if (_tradingPartnerId != TradingPartnerId)
            {
                _agreements = Array.Empty<AutoFillSearch.DropdownItem>();
                _agreementsWithData = Array.Empty<Agreement>();
                _initialAgreements = Array.Empty<Agreement>();
            }

            ToastService.RaiseError(GenerateClaim.UnableToRetrieveAgreementsMessage);
            return;
        }

        // This runs only when the request succeeds, so a failed load for a new partner is retried
        // on the next parameter update.
        _tradingPartnerId = TradingPartnerId;
    }

    /// <summary>
    /// Only the first successful search after a partner change enters this branch, because it
    /// records the partner in _tradingPartnerId. Example: moving from partner A to B, the
    /// empty-term search returns five agreements, which become the initial list and are sent to the
    /// parent; a later search returning two leaves them unchanged.
    /// </summary>
    private async Task UpdateCachedValuesIfTradingPartnerChanged(Result<Agreement[]> result)
    {
        if (_tradingPartnerId != TradingPartnerId)
        {
            _initialAgreements = result.Payload;
            _tradingPartnerId = TradingPartnerId;
            await InitialAgreementsChanged.InvokeAsync(_initialAgreements);
        }
    }

    private void HandleAgreementSelection(AutoFillSearch.DropdownItem agreement)
    {
        // A single pick narrows the dropdown to just that item, then shares the multi-select path
        // below.
        _selectedAgreements = new[] { agreement };
        _agreements = _selectedAgreements;

        HandleMultipleAgreementsSelection(_selectedAgreements);
    }
    
    private void HandleMultipleAgreementsSelection(AutoFillSearch.DropdownItem[] items)
    {
        // Ids are strings because each dropdown item is built from the agreement Id's ToString.
        var selectedAgreementIds = items.Select(i => i.Id).ToArray();
        OnMultipleAgreementsSelected.InvokeAsync(selectedAgreementIds);

        _selectedAgreements = items;
        // The working selection is looked up in _initialAgreements, so a selected item that
        // appeared only in a later filtered search is not ticked in the grid.
        _agreementsSelectedInPanel = _initialAgreements.Where(ia => selectedAgreementIds.Contains(ia.Id)).ToList();
    }

    private void HandleAgreementsCleared()
    {
        _selectedAgreements = Array.Empty<AutoFillSearch.DropdownItem>();
        // Restores the dropdown to the full initial list instead of the last filtered search.
        _agreements = _initialAgreements
            .Select(r => new AutoFillSearch.DropdownItem(r.Id.ToString(), r.Name))
            .ToArray();

        OnAgreementsCleared.InvokeAsync();
    }

    private void ShowAgreementsModal() => _agreementsModalIsVisible = true;

    private void SelectedAgreementsChanges(List<Agreement> agreements) => _agreementsSelectedInPanel = agreements;

    private void CancelChangesAndCloseAgreementsModal()
    {
        // Throws away the edits made in the grid by rebuilding the working selection from the
        // committed ids, matched against _initialAgreements as on selection.
        _agreementsSelectedInPanel = _initialAgreements.Where(ia => _selectedAgreements.Select(a => a.Id).Contains(ia.Id)).ToList();
        _agreementsModalIsVisible = false;
    }

    private void ConfirmSelectedAgreements()
    {
        _agreementsModalIsVisible = false;

        // The confirmed rows become dropdown items in the same id and name form used by
        // SearchForAgreements, so later searches exclude them from the unselected items.
        _selectedAgreements = _agreementsSelectedInPanel
            .Select(r => new AutoFillSearch.DropdownItem(r.Id.ToString(), r.Name))
            .ToArray();

        OnMultipleAgreementsSelected.InvokeAsync(_selectedAgreements.Select(a => a.Id).ToArray());
    }
}
