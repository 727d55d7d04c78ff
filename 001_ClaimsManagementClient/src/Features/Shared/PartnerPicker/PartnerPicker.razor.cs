using ClaimsManagement.Client.Infrastructure.Toast;
using General = ClaimsManagement.Languages.General;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Shared.PartnerPicker;
using ClaimsManagement.Shared.Features.Shared.PartnerPicker.AdminPartnerPicker;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TradingPartner = ClaimsManagement.Shared.Features.Shared.PartnerPicker.TradingPartner;

namespace ClaimsManagement.Client.Features.Shared.PartnerPicker;

[Authorize]
public class PartnerPicker : ComponentBase
{
    [Inject]
    private EnableToastService ToastService { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    [CascadingParameter]
    private TenantSettingMapping? ActiveTenant { get; set; }

    [Parameter]
    public string? TenantIdentifier { get; set; }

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
    public bool ShowPartnersInClaimsContext { get; set; }

    /// <summary>
    /// A value indicating whether the picker should show only partners the user has write access to
    /// </summary>
    [Parameter]
    public bool ShowPartnersUserHasWriteAccessTo { get; set; }

    /// <summary>
    /// A value indicating whether the page wants to get the admin version of the partner picker
    /// </summary>
    [Parameter]
    public bool IsAdminPage { get; set; }

    /// <summary>
    /// Sets the html Id of the component
    /// </summary>
    [Parameter]
    public string Id { get; set; } = default!;

    /// <summary>
    /// Sets the appearance for the component
    /// </summary>
    [Parameter]
    public string? Appearance { get; set; }

    /// <summary>
    /// Sets the placeholder for the component
    /// </summary>
    [Parameter]
    public string? PlaceholderText { get; set; }

    /// <summary>
    /// Callback that gets invoked when the trading partners are cleared
    /// </summary>
    [Parameter]
    public EventCallback OnTradingPartnersCleared { get; set; }

    /// <summary>
    /// Callback that gets invoked when a single trading partner is chosen
    /// </summary>
    [Parameter]
    public EventCallback<Guid> OnSingleTradingPartnersSelected { get; set; }

    /// <summary>
    /// Callback that gets invoked when multiple trading partners are chosen
    /// </summary>
    [Parameter]
    public EventCallback<Guid[]> OnMultipleTradingPartnersSelected { get; set; }

    private Enable.Design.Forms.AutoFillSearch.DropdownItem[] _tradingPartners = Array.Empty<Enable.Design.Forms.AutoFillSearch.DropdownItem>();
    private Enable.Design.Forms.AutoFillSearch.DropdownItem[] _selectedTradingPartners = Array.Empty<Enable.Design.Forms.AutoFillSearch.DropdownItem>();
    private bool _errorRetrievingTradingPartners;
    private Enable.Design.Forms.AutoFillSearch _autoFillSearch = null!;

    /// <summary>
    /// Searches for a trading partner using the search term passed in.
    /// </summary>
    /// <param name="search">Search term entered by the user</param>
    private async Task SearchForTradingPartners(string search)
    {
        // A blank or whitespace-only term empties the list without a server call and leaves the
        // error flag as it was.
        if (string.IsNullOrWhiteSpace(search))
        {
            _tradingPartners = Array.Empty<Enable.Design.Forms.AutoFillSearch.DropdownItem>();
            return;
        }

        // Clears an earlier failure before the new lookup, so a successful search enables the
        // picker again.
        _errorRetrievingTradingPartners = false;
        await GetFilterTradingPartners(search);
    }

    private async Task GetFilterTradingPartners(string search)
    {
        // Admin pages use the admin request and ignore the claims-context and write-access flags.
        var response = IsAdminPage
            ? await Mediator.Send(new GetTradingPartnersForAdminRequest(search))
            : await Mediator.Send(new GetTradingPartnersRequest(search, ShowPartnersInClaimsContext, ShowPartnersUserHasWriteAccessTo));

        if (response.IsSuccess)
        {
            // Removes entries already selected so they are not listed twice; this relies on
            // DropdownItem equality matching on Id and Name.
            var remainingPartners = response.Payload.Select(r => new Enable.Design.Forms.AutoFillSearch.DropdownItem(r.Key.ToString(), r.Name)).ToArray()
                .Except(_selectedTradingPartners);
            // Selected partners stay first and stay visible even when the new search term no
            // longer matches them.
            _tradingPartners = _selectedTradingPartners.Concat(remainingPartners).ToArray();
        }
        else
        {
            // A failed lookup leaves the picker enabled so another search can run.
            ToastService.RaiseError(General.Shared.UnableToLoadTradingPartnersText);
        }
    }

    private void HandlePartnerSelection(Enable.Design.Forms.AutoFillSearch.DropdownItem partner)
    {
        // Single selection replaces any earlier choice and shrinks the list to that one item.
        _selectedTradingPartners = new[] { partner };
        _tradingPartners = _selectedTradingPartners;

        // Partner Ids come from Guid keys, so Guid.Parse is expected to succeed; the callback is
        // not awaited.
        OnSingleTradingPartnersSelected.InvokeAsync(Guid.Parse(partner.Id));
    }

    private void HandleMultiplePartnerSelection(Enable.Design.Forms.AutoFillSearch.DropdownItem[] items)
    {
        // The callback is raised before local state changes and is not awaited, so the parent may
        // see the new Ids before the picker re-renders.
        OnMultipleTradingPartnersSelected.InvokeAsync(items.Select(i => Guid.Parse(i.Id)).ToArray());
        _selectedTradingPartners = items.ToArray();
        _tradingPartners = _selectedTradingPartners;
    }

    private void HandlePartnersCleared()
    {
        _selectedTradingPartners = Array.Empty<Enable.Design.Forms.AutoFillSearch.DropdownItem>();
        _tradingPartners = _selectedTradingPartners;
        OnTradingPartnersCleared.InvokeAsync();
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until a tenant is cascaded in, so no search can run without one.
        if (ActiveTenant != null)
        {
            builder.OpenComponent<Enable.Design.Forms.AutoFillSearch>(0);
            builder.AddComponentParameter(1, "Disabled", _errorRetrievingTradingPartners);
            builder.AddComponentParameter(2, "Items", _tradingPartners);
            builder.AddComponentParameter(3, "ShowViewMore", false);
            builder.AddComponentParameter(4, "IsMultiSelect", IsMultiSelect);
            builder.AddComponentParameter(5, "SearchTermChanged", EventCallback.Factory.Create<string>(this, SearchForTradingPartners));
            builder.AddComponentParameter(6, "SingleItemSelected", EventCallback.Factory.Create<Enable.Design.Forms.AutoFillSearch.DropdownItem>(this, HandlePartnerSelection));
            builder.AddComponentParameter(7, "MultipleItemsSelected", EventCallback.Factory.Create<Enable.Design.Forms.AutoFillSearch.DropdownItem[]>(this, HandleMultiplePartnerSelection));
            builder.AddComponentParameter(8, "ItemsCleared", EventCallback.Factory.Create(this, HandlePartnersCleared));
            builder.AddComponentParameter(9, "Id", Id);
            builder.AddComponentParameter(10, "Appearance", Appearance);
            builder.AddComponentParameter(11, "PlaceholderText", PlaceholderText);
            // Keeps a reference to the inner AutoFillSearch after each render.
            builder.AddComponentReferenceCapture(12, value =>
            {
                _autoFillSearch = (Enable.Design.Forms.AutoFillSearch)value;
            });
            builder.CloseComponent();
        }
    }
}
