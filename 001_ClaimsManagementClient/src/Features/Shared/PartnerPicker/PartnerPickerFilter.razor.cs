using ClaimsManagement.Client.Infrastructure.Toast;
using General = ClaimsManagement.Languages.General;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Shared.PartnerPicker;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TradingPartner = ClaimsManagement.Shared.Features.Shared.PartnerPicker.TradingPartner;

namespace ClaimsManagement.Client.Features.Shared.PartnerPicker;

[Authorize]
public class PartnerPickerFilter : ComponentBase
{
    [Inject]
    private EnableToastService ToastService { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    [CascadingParameter]
    private TenantSettingMapping? ActiveTenant { get; set; }

    /// <summary>
    /// A value indicate if the picker should pick multiple partners or not
    /// </summary>
    [Parameter]
    [EditorRequired]
    public bool IsMultiSelect { get; set; }

    /// <summary>
    /// A value indicating whether the picker should show partners from the claims
    /// </summary>
    [Parameter]
    [EditorRequired]
    public bool ShowPartnersInClaimsContext { get; set; }

    /// <summary>
    /// Sets the html Id of the component
    /// </summary>
    [Parameter]
    public string? Id { get; set; } = default!;

    /// <summary>
    /// Label of the partner picker filter
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Id of the partner to pre-select
    /// </summary>
    [Parameter]
    public Guid? InitiallySelectedPartner { get; set; }

    /// <summary>
    /// Callback that gets invoked when the trading partners are cleared
    /// </summary>
    [Parameter]
    [EditorRequired]
    public EventCallback OnTradingPartnersCleared { get; set; }

    /// <summary>
    /// Callback that gets invoked when a single trading partner is chosen
    /// </summary>
    [Parameter]
    [EditorRequired]
    public EventCallback<Guid> OnSingleTradingPartnersSelected { get; set; }

    /// <summary>
    /// Callback that gets invoked when multiple trading partners are chosen
    /// </summary>
    [Parameter]
    [EditorRequired]
    public EventCallback<Guid[]> OnMultipleTradingPartnersSelected { get; set; }

    /// <summary>
    /// Callback that gets invoked with the pre-selected partner, or null when none was selected
    /// </summary>
    [Parameter]
    public EventCallback<Guid?> OnInitialPartnerSelection { get; set; }

    private Enable.Design.Filters.MultiSelectFilter.FilterRecord[] _tradingPartners = Array.Empty<Enable.Design.Filters.MultiSelectFilter.FilterRecord>();
    private Enable.Design.Filters.MultiSelectFilter.FilterRecord[] _selectedTradingPartners = Array.Empty<Enable.Design.Filters.MultiSelectFilter.FilterRecord>();
    private Enable.Design.Filters.MultiSelectFilter _multiSelectFilter = null!;
    private bool _tradingPartnersHaveBeenLoaded;
    private Enable.Design.Filters.MultiSelectFilter.FilterRecord? _pendingPartnerClick;

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Loads with an empty term so the filter has options before the user types, and so a
        // pre-selected partner can be matched.
        await GetInitialTradingPartners();
    }

    /// <summary>
    /// Clears the inner filter and reports the clear; it needs a first render with a tenant, since
    /// the reference is only captured then.
    /// </summary>
    public async Task Reset()
    {
        await _multiSelectFilter.Reset();
        await OnTradingPartnersCleared.InvokeAsync();
    }

    private async Task GetInitialTradingPartners()
    {
        await GetFilterTradingPartners(string.Empty);
    }

    private async Task SearchForTradingPartners(string search)
    {
        await GetFilterTradingPartners(search);
    }

    private async Task GetFilterTradingPartners(string search)
    {
        // Write-access filtering is always off for the filter variant.
        var response = await Mediator.Send(new GetTradingPartnersRequest(search, ShowPartnersInClaimsContext, false));

        if (response.IsSuccess)
        {
            _tradingPartners = response.Payload.Select(r => new Enable.Design.Filters.MultiSelectFilter.FilterRecord(r.Key.ToString(), r.Name)).ToArray();
            // Must run before the loaded flag is set, since that flag makes every later call
            // report no initial selection.
            HandleInitiallySelectedPartnerIfSet();
            _tradingPartnersHaveBeenLoaded = true;
        }
        else
        {
            ToastService.RaiseError(General.Shared.UnableToLoadTradingPartnersText);
        }
    }

    private void HandleInitiallySelectedPartnerIfSet()
    {
        // The initial selection applies only once, on the first successful load and only while
        // nothing is selected; later loads still raise the callback with null.
        if (!InitiallySelectedPartner.HasValue || _selectedTradingPartners.Any() || _tradingPartnersHaveBeenLoaded)
        {
            OnInitialPartnerSelection.InvokeAsync(null);
            return;
        }

        // SingleOrDefault throws if more than one option has the same Id.
        var selectedPartner = _tradingPartners.SingleOrDefault(t => t.Id == InitiallySelectedPartner.ToString());

        if (selectedPartner != null)
        {
            // Selects the partner only if it is among the loaded options; otherwise the parent
            // gets null.
            SelectPartner(selectedPartner);
            return;
        }

        OnInitialPartnerSelection.InvokeAsync(null);
    }

    private void SelectPartner(Enable.Design.Filters.MultiSelectFilter.FilterRecord partner)
    {
        // If the filter reference is not captured yet, the click is applied after the next render.
        if (_multiSelectFilter is null)
        {
            _pendingPartnerClick = partner;
        }
        else
        {
            _multiSelectFilter.HandleOptionClick(partner);
        }
        _selectedTradingPartners = new[] { partner };

        OnInitialPartnerSelection.InvokeAsync(Guid.Parse(partner.Id));
    }

    private void HandleMultiplePartnerSelection(Enable.Design.Filters.MultiSelectFilter.FilterRecord[] items)
    {
        // Selection is reported only when the filter closes, not on each click.
        _selectedTradingPartners = items;

        // Earlier picks are cleared first, since a single pick is added to them; one partner is
        // reported as a single pick, more as a multiple one.
        OnTradingPartnersCleared.InvokeAsync();

        if (items.Length == 1)
        {
            OnSingleTradingPartnersSelected.InvokeAsync(Guid.Parse(items[0].Id));
        }
        else if (items.Length > 1)
        {
            OnMultipleTradingPartnersSelected.InvokeAsync(items.Select(i => Guid.Parse(i.Id)).ToArray());
        }
    }

    /// <inheritdoc />
    protected override void OnAfterRender(bool firstRender)
    {
        if (_pendingPartnerClick != null && _multiSelectFilter != null)
        {
            var partner = _pendingPartnerClick;
            _pendingPartnerClick = null;
            _multiSelectFilter.HandleOptionClick(partner);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders without a tenant, so the filter reference is never captured; Reset would
        // fail and the initial selection is not applied to the filter.
        if (ActiveTenant != null)
        {
            builder.OpenComponent<Enable.Design.Filters.MultiSelectFilter>(0);
            builder.AddComponentParameter(1, "Label", Label);
            builder.AddComponentParameter(2, "Options", _tradingPartners);
            builder.AddComponentParameter(3, "IncludeSearch", true);
            builder.AddComponentParameter(4, "IncludeClearPanel", true);
            builder.AddComponentParameter(5, "SearchTermChanged", EventCallback.Factory.Create<string>(this, SearchForTradingPartners));
            builder.AddComponentParameter(6, "FilterClosed", EventCallback.Factory.Create<Enable.Design.Filters.MultiSelectFilter.FilterRecord[]>(this, HandleMultiplePartnerSelection));
            builder.AddComponentParameter(7, "MultipleValueString", General.Shared.MultipleValues);
            builder.AddComponentReferenceCapture(8, value =>
            {
                _multiSelectFilter = (Enable.Design.Filters.MultiSelectFilter)value;
            });
            builder.CloseComponent();
        }
    }
}
