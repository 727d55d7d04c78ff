/*
 * Shows a tenant's activity log as a searchable, filterable grid. The page loads the user's
 * permissions and an initial search once a cascaded tenant arrives, then re-runs the search when
 * the form is submitted or the filters are reset. One request object is shared by every filter
 * control and sent through MediatR. A row click moves to a page chosen from the activity's event
 * type. If the cascaded tenant changes, or the user is not an admin type, the page sends the user
 * back to the tenant home page.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Blazored.FluentValidation;
using ClaimsManagement.Client.Features.ActivityListing.UserPicker;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.State;
using General = ClaimsManagement.Languages.General;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.ActivityListing;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ActivityListingResources = ClaimsManagement.Languages.Features.ActivityListing.ActivityListing;

namespace ClaimsManagement.Client.Features.ActivityListing;

/// <summary>
/// Requires an authorized user, and the route takes the tenant identifier that every outgoing
/// navigation link reuses.
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/{TenantIdentifier}/activity-listing")]
public class ActivityListingPage : ComponentBase
{
    /// <summary>
    /// Stays null until an ancestor cascades it; until then OnParametersSetAsync loads nothing, so
    /// the page keeps showing its initial loading state.
    /// </summary>
    [CascadingParameter]
    private TenantSettingMapping? ActiveTenant { get; set; }

    [Parameter]
    public string? TenantIdentifier { get; set; }

    /// <summary>
    /// One instance lives for the whole page. The EditForm uses it as its model, and the filter
    /// callbacks change it in place, so each search sends whatever filter values are current.
    /// </summary>
    private readonly GetActivityListingRequest _activityListingRequest = new();

    /// <summary>
    /// Maps each event key string to its display name. It is filled once in OnInitialized and gives
    /// the event filter its options.
    /// </summary>
    private readonly Dictionary<string, string> _events = [];

    /// <summary>
    /// Holds the first tenant id seen, so a later change of the cascaded tenant can be detected.
    /// </summary>
    private Guid? _cachedTenantKey;

    /// <summary>
    /// Drives the loading state of the results area only, separate from the page-wide initial load.
    /// </summary>
    private bool _isSearching;

    /// <summary>
    /// Null until a search succeeds; a failed search leaves the previous list in place.
    /// </summary>
    private ICollection<GetActivityListingRequest.Activity>? _activities;

    /// <summary>
    /// Used as the fallback text when a user name, or the user name column title resource, is null.
    /// </summary>
    private const string Enable = "Enable";

    /// <summary>
    /// Picks the title of the name column from the permissions: both claims and settlements gives
    /// the combined label, settlements only gives Settlement, and anything else, including no
    /// permissions loaded yet, gives Claim.
    /// </summary>
    private string ContextString => _userPermissions is { HasAnyClaimsPermissions: true, HasAnySettlementsPermissions: true }
        ? General.General.ClaimSlashSettlement
        : _userPermissions is { HasAnySettlementsPermissions: true }
            ? General.General.Settlement
            : General.General.Claim;

    /// <summary>
    /// Assigned through component reference capture when the filter renders; ClearSelectedFilters
    /// relies on it being set.
    /// </summary>
    private Enable.Design.Filters.SingleSelectFilter? _eventSelector;

    private UserPickerFilter? _userFilter;

    private UserPermissions? _userPermissions;

    /// <summary>
    /// Holds the chosen event as an int and is copied into the request only when a search runs, so
    /// choosing an event alone does not change the request.
    /// </summary>
    private int? SelectedEvent { get; set; }

    [Inject]
    private BreadcrumbsState BreadcrumbsState { get; set; } = default!;

    [Inject]
    private IPermissionsService PermissionsService { get; set; } = default!;

    [Inject]
    private NavigationManager NavManager { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    /// <summary>
    /// True until the first GetActivities finishes. It hides the whole page content meanwhile and
    /// stops OnParametersSetAsync from loading again.
    /// </summary>
    private bool IsInitiallyLoading { get; set; } = true;

    /// <summary>
    /// Builds the markup by hand. Each sequence number is a fixed literal for its position, which
    /// lets the renderer match elements between renders, so existing numbers must not be reused or
    /// reordered when the tree changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-8 overflow-y-auto");
        builder.OpenComponent<DisplayOnceLoaded>(2);
        builder.AddComponentParameter(3, "LoadingWhile", IsInitiallyLoading);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(pageBuilder =>
        {
            pageBuilder.OpenElement(5, "h1");
            pageBuilder.AddContent(6, ActivityListingResources.ActivityLogs);
            pageBuilder.CloseElement();

            pageBuilder.OpenComponent<EditForm>(8);
            pageBuilder.AddComponentParameter(9, "Model", _activityListingRequest);
            // The form calls GetActivities only after validation passes, so a submit with an
            // invalid model never searches.
            pageBuilder.AddComponentParameter(10, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, GetActivities));
            pageBuilder.AddComponentParameter(11, "class", "filter-container m-0");
            pageBuilder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)(_ => formBuilder =>
            {
                formBuilder.OpenElement(13, "div");
                formBuilder.AddAttribute(14, "class", "eds-filter-layout");
                // Validates the form model on submit; this decides whether OnValidSubmit fires.
                formBuilder.OpenComponent<FluentValidationValidator>(15);
                formBuilder.CloseComponent();

                formBuilder.OpenElement(17, "div");
                formBuilder.AddAttribute(18, "class", "eds-form-group col-start-1");
                formBuilder.OpenComponent<Enable.Design.Filters.SearchBar>(19);
                formBuilder.AddComponentParameter(20, "Label", General.General.Search);
                // The search text is bound one way in and written back through the changed
                // callback straight into the shared request.
                formBuilder.AddComponentParameter(21, "SearchString", _activityListingRequest.SearchString);
                formBuilder.AddComponentParameter(22, "SearchStringChanged", EventCallback.Factory.Create<string>(this, value => _activityListingRequest.SearchString = value));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();

                formBuilder.OpenElement(24, "div");
                formBuilder.AddAttribute(25, "class", "eds-filter-layout--filters mb-4");

                formBuilder.OpenElement(26, "div");
                formBuilder.AddAttribute(27, "class", "fs-exclude");
                formBuilder.OpenComponent<UserPickerFilter>(28);
                formBuilder.AddComponentParameter(29, "IsMultiSelect", true);
                formBuilder.AddComponentParameter(30, "Label", General.General.Users);
                // The three user callbacks keep the request's UserIds in step with the picker; see
                // the handlers below for how each one changes the list.
                formBuilder.AddComponentParameter(31, "OnUsersCleared", EventCallback.Factory.Create(this, HandleUsersCleared));
                formBuilder.AddComponentParameter(32, "OnSingleUsersSelected", EventCallback.Factory.Create<Guid>(this, HandleSingleUserSelected));
                formBuilder.AddComponentParameter(33, "OnMultipleUsersSelected", EventCallback.Factory.Create<Guid[]>(this, HandleMultipleUserSelected));
                formBuilder.AddComponentReferenceCapture(34, value => _userFilter = (UserPickerFilter)value);
                formBuilder.CloseComponent();
                formBuilder.CloseElement();

                formBuilder.OpenComponent<Enable.Design.Filters.SingleSelectFilter>(36);
                formBuilder.AddComponentParameter(37, "Label", ActivityListingResources.Event);
                // The event is recorded when the filter closes, not on each change within it.
                formBuilder.AddComponentParameter(38, "FilterClosed", EventCallback.Factory.Create<Enable.Design.Filters.SingleSelectFilter.FilterRecord>(this, HandleEventSelected));
                formBuilder.AddComponentParameter(39, "IncludeClearPanel", true);
                // The options are rebuilt from the dictionary on every render and ordered by
                // display name, not by enum value.
                formBuilder.AddComponentParameter(40, "Options", _events
                    .Select(o => new Enable.Design.Filters.SingleSelectFilter.FilterRecord(o.Key, o.Value))
                    .OrderBy(o => o.Name)
                    .ToArray());
                formBuilder.AddComponentReferenceCapture(41, value => _eventSelector = (Enable.Design.Filters.SingleSelectFilter)value);
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<Enable.Design.Filters.DateRangeFilter>(43);
                formBuilder.AddComponentParameter(44, "Label", General.General.Dates);
                formBuilder.AddComponentParameter(45, "StartDateValue", _activityListingRequest.StartDate);
                formBuilder.AddComponentParameter(46, "StartDateValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => _activityListingRequest.StartDate = value));
                formBuilder.AddComponentParameter(47, "EndDateValue", _activityListingRequest.EndDate);
                formBuilder.AddComponentParameter(48, "EndDateValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => _activityListingRequest.EndDate = value));
                formBuilder.CloseComponent();

                formBuilder.OpenElement(50, "div");
                formBuilder.AddAttribute(51, "class", "flex flex-row space-y-0 space-x-4 col-start-2 row-start-3 3xl:col-start-4 3xl:row-start-2");

                formBuilder.OpenElement(52, "button");
                // This button is both a form reset and a click handler; ClearSelectedFilters
                // clears the model, resets the picker components and searches again.
                formBuilder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSelectedFilters));
                formBuilder.AddAttribute(54, "type", "reset");
                formBuilder.AddAttribute(55, "class", "eds-button eds-button--tertiary eds-button--small");
                formBuilder.AddAttribute(56, "aria-label", General.General.Reset);
                formBuilder.AddContent(57, General.General.Reset);
                formBuilder.CloseElement();

                formBuilder.OpenElement(59, "button");
                formBuilder.AddAttribute(60, "data-at-search");
                formBuilder.AddAttribute(61, "class", "eds-button eds-button--prominent h-8 grow focus:border-steel-60");
                // Submitting goes through EditForm validation before any search.
                formBuilder.AddAttribute(62, "type", "submit");
                formBuilder.AddAttribute(63, "aria-label", General.General.Search);
                formBuilder.AddContent(64, General.General.Search);
                formBuilder.CloseElement();

                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            pageBuilder.CloseComponent();

            pageBuilder.OpenComponent<DisplayOnceLoaded>(66);
            // Results show a loading state only while a search is running; the rest of the page
            // stays visible.
            pageBuilder.AddComponentParameter(67, "LoadingWhile", _isSearching);
            pageBuilder.AddAttribute(68, "ChildContent", (RenderFragment)(resultsBuilder =>
            {
                // Null here means no search has succeeded yet, because this area renders only
                // after the first GetActivities has finished.
                if (_activities is null)
                {
                    resultsBuilder.OpenElement(69, "h3");
                    resultsBuilder.AddAttribute(70, "class", "error-message");
                    resultsBuilder.AddContent(71, ActivityListingResources.ErrorRetrievingActivityDataMessage);
                    resultsBuilder.CloseElement();
                    return;
                }

                // A successful search with zero rows gets its own message, separate from the error
                // case.
                if (!_activities.Any())
                {
                    resultsBuilder.OpenElement(72, "h3");
                    resultsBuilder.AddAttribute(73, "class", "no-data-message pt-24 mx-auto text-center bg-[url(/images/magnifying-glass_grey.svg)] bg-no-repeat bg-center text-steel-60");
                    resultsBuilder.AddContent(74, ActivityListingResources.NoActivitiesDataMessage);
                    resultsBuilder.CloseElement();
                    return;
                }

                resultsBuilder.OpenElement(75, "div");
                resultsBuilder.AddAttribute(76, "class", "w-full bg-white rounded-xl");
                resultsBuilder.OpenComponent<Enable.Design.Grids.Grid.Grid<GetActivityListingRequest.Activity>>(77);
                resultsBuilder.AddComponentParameter(78, "Items", _activities);
                resultsBuilder.AddComponentParameter(79, "TableClass", "eds-table w-[calc(100%+4rem)]");
                // A row click leads to a page chosen by the activity's event; see
                // NavigateToClickThroughEvent.
                resultsBuilder.AddComponentParameter(80, "OnRowClick", EventCallback.Factory.Create<GetActivityListingRequest.Activity>(this, NavigateToClickThroughEvent));
                resultsBuilder.AddComponentParameter(81, "Sortable", true);
                resultsBuilder.AddAttribute(82, "Columns", (RenderFragment)(columnsBuilder =>
                {
                    columnsBuilder.OpenComponent<Enable.Design.Grids.Grid.Column<GetActivityListingRequest.Activity>>(83);
                    // The Field expressions give the grid a value per column, which is used for
                    // sorting since Sortable is on.
                    columnsBuilder.AddComponentParameter(84, "Field", (Expression<Func<GetActivityListingRequest.Activity, object>>)(a => a.Event));
                    columnsBuilder.AddComponentParameter(85, "Title", ActivityListingResources.Event);
                    columnsBuilder.AddAttribute(86, "ChildContent", (RenderFragment<GetActivityListingRequest.Activity>)(context => cellBuilder =>
                    {
                        cellBuilder.OpenElement(87, "p");
                        cellBuilder.AddAttribute(88, "class", "text-black");
                        cellBuilder.AddContent(89, context.Event.GetDisplayName());
                        cellBuilder.CloseElement();
                    }));
                    columnsBuilder.CloseComponent();

                    columnsBuilder.OpenComponent<Enable.Design.Grids.Grid.Column<GetActivityListingRequest.Activity>>(91);
                    // A null name becomes an empty string, so rows without a claim or settlement
                    // still get a value in this column.
                    columnsBuilder.AddComponentParameter(92, "Field", (Expression<Func<GetActivityListingRequest.Activity, object>>)(a => a.ClaimOrSettlementName ?? string.Empty));
                    columnsBuilder.AddComponentParameter(93, "class", "fs-exclude");
                    columnsBuilder.AddComponentParameter(94, "HeaderClass", "context-string");
                    columnsBuilder.AddComponentParameter(95, "Title", ContextString);
                    columnsBuilder.AddAttribute(96, "ChildContent", (RenderFragment<GetActivityListingRequest.Activity>)(context => cellBuilder =>
                    {
                        cellBuilder.OpenElement(97, "p");
                        cellBuilder.AddAttribute(98, "class", "text-black truncate");
                        cellBuilder.AddAttribute(99, "title", context.ClaimOrSettlementName);
                        cellBuilder.AddContent(100, context.ClaimOrSettlementName);
                        cellBuilder.CloseElement();
                    }));
                    columnsBuilder.CloseComponent();

                    columnsBuilder.OpenComponent<Enable.Design.Grids.Grid.Column<GetActivityListingRequest.Activity>>(102);
                    columnsBuilder.AddComponentParameter(103, "Field", (Expression<Func<GetActivityListingRequest.Activity, object>>)(a => a.JsonPayload));
                    columnsBuilder.AddComponentParameter(104, "class", "fs-exclude");
                    columnsBuilder.AddComponentParameter(105, "Title", General.General.Details);
                    columnsBuilder.AddAttribute(106, "ChildContent", (RenderFragment<GetActivityListingRequest.Activity>)(context => cellBuilder =>
                    {
                        cellBuilder.OpenElement(107, "p");
                        cellBuilder.AddAttribute(108, "class", "text-black");
                        cellBuilder.AddAttribute(109, "title", context.JsonPayload);
                        cellBuilder.AddContent(110, context.JsonPayload);
                        cellBuilder.CloseElement();
                    }));
                    columnsBuilder.CloseComponent();

                    columnsBuilder.OpenComponent<Enable.Design.Grids.Grid.Column<GetActivityListingRequest.Activity>>(112);
                    columnsBuilder.AddComponentParameter(113, "class", "fs-exclude");
                    // This column has no cell template. A null user name falls back to the Enable
                    // constant.
                    columnsBuilder.AddComponentParameter(114, "Field", (Expression<Func<GetActivityListingRequest.Activity, object>>)(a => a.UserName ?? Enable));
                    columnsBuilder.AddComponentParameter(115, "Title", ActivityListingResources.Username ?? Enable);
                    columnsBuilder.CloseComponent();

                    columnsBuilder.OpenComponent<Enable.Design.Grids.Grid.Column<GetActivityListingRequest.Activity>>(117);
                    columnsBuilder.AddComponentParameter(118, "Field", (Expression<Func<GetActivityListingRequest.Activity, object>>)(a => a.Timestamp));
                    columnsBuilder.AddComponentParameter(119, "Title", ActivityListingResources.Timestamp);
                    columnsBuilder.AddAttribute(120, "ChildContent", (RenderFragment<GetActivityListingRequest.Activity>)(context => cellBuilder =>
                    {
                        cellBuilder.OpenElement(121, "p");
                        // The tooltip gives a short day-first time in the browser's local time
                        // zone, while the cell text uses the RFC1123 "R" format, which is GMT.
                        cellBuilder.AddAttribute(122, "title", context.Timestamp.LocalDateTime.ToString("dd/MM/yyyy HH:mm"));
                        // Formats the timestamp with the standard RFC1123 "R" pattern.
                        cellBuilder.AddContent(123, context.Timestamp.ToString("R"));
                        cellBuilder.CloseElement();
                    }));
                    columnsBuilder.CloseComponent();
                }));
                resultsBuilder.CloseComponent();
                resultsBuilder.CloseElement();
            }));
            pageBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the event options before the first render, so the filter has options from the start,
    /// and sets the breadcrumb for this page.
    /// </summary>
    protected override void OnInitialized()
    {
        GetEvents();

        BreadcrumbsState.SetCurrentPage(General.Breadcrumbs.ActivityLog, General.Breadcrumbs.Config);
    }

    /// <summary>
    /// Runs on every parameter update. The first tenant id is cached; if a later update brings a
    /// different tenant id (say A cached, then B arrives), the user is sent home and nothing loads.
    /// After the first load, later updates return early, so permissions and activities are fetched
    /// only once per page instance.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (ActiveTenant is not null)
        {
            _cachedTenantKey ??= ActiveTenant.Id;

            if (_cachedTenantKey != ActiveTenant.Id)
            {
                NavigateToHomePage();
                return;
            }

            if (!IsInitiallyLoading)
            {
                return;
            }

            await GetPermissions();
            await GetActivities();
        }
    }

    private async Task GetPermissions()
    {
        // Called only after OnParametersSetAsync has checked ActiveTenant for null.
        _userPermissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant!);

        // Only TenantAdmin and PlatformAdmin may stay; every other user type is sent to the tenant
        // home page. The search that follows still runs, since navigation does not stop this
        // method.
        if (_userPermissions.UserType is not UserType.TenantAdmin and not UserType.PlatformAdmin)
        {
            NavigateToHomePage();
        }
    }

    private async Task GetActivities()
    {
        // Set before the await, so any render during the request shows the results area as
        // loading.
        _isSearching = true;

        // The single selected event becomes a one-item list, for example 3 becomes
        // [(ActivityLogEvent)3]. With no selection the list is empty and the request carries no
        // event values.
        _activityListingRequest.Events = SelectedEvent is not null
            ? [(ActivityLogEvent)SelectedEvent]
            : [];

        // MediatR sends the shared request to its handler; the result reports success and carries
        // the payload.
        var result = await Mediator.Send(_activityListingRequest);

        // On failure _activities keeps its old value, so a first failure shows the error message
        // and a later one keeps the previous rows.
        if (result.IsSuccess)
        {
            _activities = result.Payload;
        }

        // Both flags are cleared whether or not the search succeeded, which ends the initial
        // loading state either way.
        IsInitiallyLoading = false;
        _isSearching = false;
    }

    /// <summary>
    /// Clears the model first, so the search at the end runs with no filters. It then resets both
    /// picker components so what they display matches the cleared model.
    /// </summary>
    private async Task ClearSelectedFilters()
    {
        _activityListingRequest.SearchString = null;
        _activityListingRequest.UserIds.Clear();
        _activityListingRequest.Events = [];
        SelectedEvent = null;
        _activityListingRequest.StartDate = null;
        _activityListingRequest.EndDate = null;

        // Both references are set only once the form has rendered, which happens after the initial
        // load.
        await _userFilter!.Reset();
        await _eventSelector!.Reset();

        await GetActivities();
    }

    /// <summary>
    /// Uses Dictionary.Add, which throws on a key that already exists, so this must run only once
    /// per instance, as OnInitialized ensures.
    /// </summary>
    private void GetEvents()
    {
        // The dictionary key is the enum's string key, parsed back to an int in HandleEventSelected.
        foreach (var kvp in EnumHelpers.GetAsDictionary<ActivityLogEvent>())
        {
            _events.Add(kvp.Key, kvp.Value.GetDisplayName());
        }
    }

    /// <summary>
    /// Empties the user filter, so the next search is not limited to any user.
    /// </summary>
    private void HandleUsersCleared()
    {
        _activityListingRequest.UserIds.Clear();
    }

    /// <summary>
    /// Appends to the existing list without clearing it or checking for the same id, so repeated
    /// single selections build up.
    /// </summary>
    private void HandleSingleUserSelected(Guid selectedUser)
    {
        _activityListingRequest.UserIds.Add(selectedUser);
    }

    /// <summary>
    /// Replaces the whole list with the given users instead of adding to it.
    /// </summary>
    private void HandleMultipleUserSelected(Guid[] selectedUsers)
    {
        _activityListingRequest.UserIds.Clear();
        _activityListingRequest.UserIds.AddRange(selectedUsers);
    }

    private void HandleEventSelected(Enable.Design.Filters.SingleSelectFilter.FilterRecord? eventType)
    {
        // Parses the option key back to the enum's int, for example "4" gives 4; a null record
        // means the filter was cleared.
        SelectedEvent = eventType is null ? null : int.Parse(eventType.Id);
    }

    private void NavigateToHomePage()
    {
        // Passing false navigates on the client without reloading the page.
        NavManager.NavigateTo($"/{TenantIdentifier}", false);
    }

    /// <summary>
    /// Claim create or edit and settlement create go to their listing page with UrlData as the
    /// query string. A calendar create goes to the calendar list, and a calendar edit puts UrlData
    /// into the path. Any other event is handled by HandleDefaultNavigationCase.
    /// </summary>
    private void NavigateToClickThroughEvent(GetActivityListingRequest.Activity activity)
    {
        switch (activity.Event)
        {
            case ActivityLogEvent.ClaimCreated:
            case ActivityLogEvent.ClaimEdited:
                NavManager.NavigateTo($"/{TenantIdentifier}/claims-listing?{activity.UrlData}", false);
                break;

            case ActivityLogEvent.SettlementCreated:
                NavManager.NavigateTo($"/{TenantIdentifier}/settlements-listing?{activity.UrlData}", false);
                break;

            case ActivityLogEvent.CustomCalendarCreated:
                NavManager.NavigateTo($"/{TenantIdentifier}/calendars", false);
                break;

            case ActivityLogEvent.CustomCalendarEdited:
                NavManager.NavigateTo($"/{TenantIdentifier}/calendar/{activity.UrlData}", false);
                break;

            default:
                HandleDefaultNavigationCase(activity); break;
        }
    }

    /// <summary>
    /// Chooses the page from the event's permission mode: None does nothing, Settlements goes to
    /// the settlement page and any other mode to the claim page. For example, a Settlements event
    /// with id 42 opens /{TenantIdentifier}/settlement/42.
    /// </summary>
    private void HandleDefaultNavigationCase(GetActivityListingRequest.Activity activity)
    {
        var permissionMode = activity.Event.GetPermissionMode();

        if (permissionMode == PermissionMode.None)
        {
            return;
        }

        var path = permissionMode == PermissionMode.Settlements ? "settlement" : "claim";

        NavManager.NavigateTo($"/{TenantIdentifier}/{path}/{activity.ClaimOrSettlementId}", false);
    }
}
