/*
 * Renders an admin page that loads one custom calendar by id, lets the user edit its name, start
 * date and periods, previews it, saves it, and deletes it, optionally moving linked settings to a
 * replacement calendar. The render tree is built by hand in BuildRenderTree. Event handlers only
 * change private fields, and the computed properties turn those fields into button states, labels
 * and modal text on each render. OnInitializedAsync loads the calendar and a feature flag
 * together, while OnParametersSetAsync checks the tenant and the user's permissions. Deletion
 * takes two steps: DeleteClicked fetches reference data and opens the modal, then DeleteConfirmed
 * sends the delete request and resets the deletion state.
 */
#nullable enable
using System.Globalization;
using System.Linq.Expressions;
using Blazored.FluentValidation;
using ClaimsManagement.Client.Features.CustomCalendars.Shared;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;
using ClaimsManagement.Shared.Features.CustomCalendars.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Enable.Design.Grids.Listing;
using Enable.Design.Grids.Shared;
using Enable.Design.Modal;
using Enable.EnumDisplayName;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GenerationFrequency = ClaimsManagement.Shared.Features.Shared.GenerationFrequency;

namespace ClaimsManagement.Client.Features.CustomCalendars.EditCustomCalendar;

[Authorize]
[Route("/{TenantIdentifier}/calendar/{CalendarId:guid}")]
public class EditCustomCalendar : ComponentBase
{
  [Inject] private EnableToastService ToastService { get; set; } = null!;
  [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
  [Inject] private NavigationManager NavManager { get; set; } = null!;
  [Inject] private IMediator Mediator { get; set; } = null!;
  [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
  [Inject] private BreadcrumbsState BreadcrumbsState { get; set; } = null!;
  /// <summary>
  /// Supplied by an ancestor component. While it is null, ButtonsDisabled stays true and
  /// SaveCalendar returns early, so nothing can be saved or deleted without a tenant.
  /// </summary>
  [CascadingParameter] private TenantSettingMapping? ActiveTenant { get; set; }

  [Parameter] public string? TenantIdentifier { get; set; }
  /// <summary>
  /// Taken from the route segment constrained to a guid. When it is absent, requests fall back to
  /// GetValueOrDefault, which yields Guid.Empty.
  /// </summary>
  [Parameter] public Guid? CalendarId { get; set; }

  /// <summary>
  /// Keeps DisplayOnceLoaded in its loading state. Only a successful calendar fetch sets it to
  /// false.
  /// </summary>
  private bool _isLoading = true;
  /// <summary>
  /// Options for the replacement frequency select, keyed by string. OnInitializedAsync removes
  /// OneOff from this dictionary before the modal can render it.
  /// </summary>
  private readonly Dictionary<string, GenerationFrequency> _frequencies = EnumHelpers.GetAsDictionary<GenerationFrequency>();
  private CustomCalendar _calendar = new();
  private List<CalendarPeriod> _selectedPeriods = [];
  /// <summary>
  /// Starts on UseCustomCalendar, so a replacement calendar must be picked unless the user switches
  /// to another frequency.
  /// </summary>
  private int _selectedFrequency = (int)GenerationFrequency.UseCustomCalendar;
  /// <summary>
  /// Copy of the ImproveCustomCalendarDeletion feature flag. When it is false, the modal shows only
  /// the older warning, and no frequency or replacement calendar is sent.
  /// </summary>
  private bool _improveCalendarDeletion;

  public const string EditCalendarFormId = "edit-calendar-form";
  private bool _isSaving;
  private bool _isDeleting;
  private bool _checkingCalendarReferences;

  /// <summary>
  /// Blocks Save and Delete while any save, delete or reference check is running, which stops a
  /// second click from starting an overlapping request.
  /// </summary>
  private bool ButtonsDisabled => ActiveTenant == null || _isSaving || _isDeleting || _checkingCalendarReferences;

  private bool _referenceCheckSuccessful;
  /// <summary>
  /// Gates the modal's action. Deletion needs a successful reference check, a valid replacement
  /// choice and fewer than 50 references.
  /// </summary>
  private bool CanDeleteCalendar => _referenceCheckSuccessful && CalendarReplacementIsValid && !CalendarHasTooManyUsages;
  private List<GetSettingsHierarchyDirectReferencesCountRequest.Calendar>? _replacementCalendars;

  /// <summary>
  /// Because &amp;&amp; binds tighter than ||, this reads as: flag off, OR exactly one replacement
  /// selected, OR the frequency is not UseCustomCalendar, OR there are no references. Example: flag
  /// on, 3 references, custom frequency and nothing selected gives false. Selecting one row gives
  /// true.
  /// </summary>
  private bool CalendarReplacementIsValid =>
    !_improveCalendarDeletion ||
    _replacementCalendars is not null &&
    _replacementCalendars.Count == 1 ||
    (!SelectedFrequencyIsCustomCalendar || NoReplacementNeeded);

  /// <summary>
  /// Holds the first tenant id seen. OnParametersSetAsync compares later tenants against it.
  /// </summary>
  private Guid? _cachedTenantKey;
  /// <summary>
  /// The latest period end date. GetCustomCalendar sets it first, and PeriodsListing updates it
  /// later through UpdateEndDate. It is the anchor for the ten-year start-date limit.
  /// </summary>
  private DateOnly? _endDateToDisplay;
  private GetSettingsHierarchyDirectReferencesCountRequest.DataForCalendarReplacement? _dataForCalendarReplacement;
  /// <summary>
  /// True when 50 or more settings refer to this calendar (49 gives false, 50 gives true). In that
  /// case the replacement UI is hidden and CanDeleteCalendar is false.
  /// </summary>
  private bool CalendarHasTooManyUsages => _dataForCalendarReplacement is not null &&
                                           _dataForCalendarReplacement.NumberOfReferences >= 50;
  
  private bool SelectedFrequencyIsCustomCalendar => _selectedFrequency == (int)GenerationFrequency.UseCustomCalendar;
  /// <summary>
  /// True when no reference data has been loaded, or when the count is zero.
  /// </summary>
  private bool NoReplacementNeeded => _dataForCalendarReplacement?.NumberOfReferences is null or 0;
  

  private string SaveMessage => _isSaving ? Languages.General.General.Saving : Languages.General.General.Save;

  /// <summary>
  /// With the flag on and references present, the button reads as delete-and-replace. Otherwise it
  /// reads as a plain delete.
  /// </summary>
  private string DeletionMessage => _improveCalendarDeletion && !NoReplacementNeeded
    ? Languages.Features.CustomCalendars.CustomCalendars.DeleteAndReplace
    : Languages.General.General.Delete;

  private string DeletionActionMessage => _improveCalendarDeletion && !NoReplacementNeeded
    ? Languages.Features.CustomCalendars.CustomCalendars.DeletingAndReplacing
    : Languages.General.General.Deleting;

  /// <summary>
  /// Chooses the modal warning. With the flag on, it shows either the linked-data warning with the
  /// calendar's date range or the too-many-usages text with the count. With the flag off, it shows
  /// the older warning with the count. The null-forgiving uses hold because the modal only renders
  /// this when reference data exists.
  /// </summary>
  private string MessageToDisplayWhenDeleting =>
    _improveCalendarDeletion
      ? !CalendarHasTooManyUsages
        ? string.Format(Languages.Features.CustomCalendars.CustomCalendars.LinkedDataWarning, _calendar.StartDate?.ToString("MMM d, yyyy"), _endDateToDisplay?.ToString("MMM d, yyyy"))
        : string.Format(Languages.Features.CustomCalendars.CustomCalendars.CalendarHasTooManyUsages, _dataForCalendarReplacement!.NumberOfReferences)
      : string.Format(Languages.Features.CustomCalendars.CustomCalendars.LinkedDataWarningOld, _dataForCalendarReplacement!.NumberOfReferences);

  /// <summary>
  /// Builds the page by hand. The calendar form and PeriodsListing sit on the left, the
  /// CalendarView preview or an info message on the right, then the button bar and the delete
  /// modal. Each sequence number is a fixed literal so the renderer can match elements between
  /// renders.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<DisplayOnceLoaded>(0);
    builder.AddComponentParameter(1, "LoadingWhile", _isLoading);
    builder.AddAttribute(2, "ChildContent", (RenderFragment)(pageBuilder =>
    {
      pageBuilder.OpenElement(3, "div");
      pageBuilder.AddAttribute(4, "class", "grow py-8 flex flex-col h-[calc(100%-4rem)] overflow-hidden");

      pageBuilder.OpenElement(5, "div");
      pageBuilder.AddAttribute(6, "class", "pl-8 pb-2");
      pageBuilder.OpenElement(7, "h1");
      pageBuilder.AddContent(8, Languages.Features.CustomCalendars.CustomCalendars.EditCustomCalendar);
      pageBuilder.CloseElement();
      pageBuilder.OpenElement(10, "p");
      pageBuilder.AddContent(11, Languages.Features.CustomCalendars.CustomCalendars.EditCustomCalendarPageDescription);
      pageBuilder.CloseElement();
      pageBuilder.CloseElement();

      pageBuilder.OpenElement(13, "div");
      pageBuilder.AddAttribute(14, "class", "flex flex-row grow overflow-hidden");

      pageBuilder.OpenElement(15, "div");
      pageBuilder.AddAttribute(16, "class", "w-2/5 2xl:w-1/2");
      pageBuilder.OpenElement(17, "div");
      pageBuilder.AddAttribute(18, "class", "pr-8 border-r border-steel-20 overflow-x-hidden overflow-y-auto h-full");

      pageBuilder.OpenComponent<EditForm>(19);
      pageBuilder.AddComponentParameter(20, "id", EditCalendarFormId);
      pageBuilder.AddComponentParameter(21, "class", "eds-stack eds-spacing--4 pl-8");
      pageBuilder.AddComponentParameter(22, "Model", _calendar);
      // SaveCalendar runs only after the FluentValidationValidator below finds the model valid.
      pageBuilder.AddComponentParameter(23, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveCalendar));
      pageBuilder.AddAttribute(24, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
      {
        formBuilder.OpenComponent<FluentValidationValidator>(25);
        formBuilder.CloseComponent();

        formBuilder.OpenElement(27, "div");
        formBuilder.AddAttribute(28, "id", "details");
        formBuilder.AddAttribute(29, "class", "mb-6");
        formBuilder.OpenElement(30, "h2");
        formBuilder.AddAttribute(31, "class", "m-0 mt-4");
        formBuilder.AddContent(32, Languages.General.General.Details);
        formBuilder.CloseElement();

        formBuilder.OpenElement(34, "fieldset");
        formBuilder.AddAttribute(35, "class", "eds-fieldset pl-0 mt-2");
        formBuilder.OpenElement(36, "div");
        formBuilder.AddAttribute(37, "class", "eds-grid-form eds-grid--size-65");
        formBuilder.OpenElement(38, "div");

        formBuilder.OpenElement(39, "div");
        formBuilder.AddAttribute(40, "class", "eds-form-group");
        formBuilder.OpenElement(41, "label");
        formBuilder.AddAttribute(42, "class", "block eds-input__label");
        formBuilder.AddAttribute(43, "for", "name");
        formBuilder.AddContent(44, Languages.General.General.Name);
        formBuilder.CloseElement();
        formBuilder.OpenComponent<InputText>(46);
        formBuilder.AddComponentParameter(47, "id", "name");
        formBuilder.AddComponentParameter(48, "class", "eds-input");
        formBuilder.AddComponentParameter(49, "DisplayName", Languages.General.General.Name);
        formBuilder.AddComponentParameter(50, "Value", _calendar.Name);
        // Writes straight into the calendar model. The ValueExpression lets the validation message
        // for the same property find this field.
        formBuilder.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _calendar.Name = value));
        formBuilder.AddComponentParameter(52, "ValueExpression", (Expression<Func<string>>)(() => _calendar.Name));
        formBuilder.CloseComponent();
        formBuilder.OpenComponent<ValidationMessage<string>>(54);
        formBuilder.AddComponentParameter(55, "id", "name-validation");
        formBuilder.AddComponentParameter(56, "class", "pt-2");
        formBuilder.AddComponentParameter(57, "For", (Expression<Func<string>>)(() => _calendar.Name));
        formBuilder.CloseComponent();
        formBuilder.CloseElement();

        formBuilder.OpenElement(59, "div");
        formBuilder.AddAttribute(60, "class", "eds-form-group");
        formBuilder.OpenElement(61, "label");
        formBuilder.AddAttribute(62, "class", "block eds-input__label");
        formBuilder.AddAttribute(63, "for", "start-date");
        formBuilder.AddContent(64, Languages.General.General.StartDate);
        formBuilder.CloseElement();
        formBuilder.OpenElement(66, "input");
        formBuilder.AddAttribute(67, "id", "start-date");
        formBuilder.AddAttribute(68, "class", "eds-input");
        formBuilder.AddAttribute(69, "type", "date");
        // Limits the browser's date picker to the same range that ValidateStartDate enforces: no
        // earlier than ten years before the last period end, and no later than the earliest period
        // end.
        formBuilder.AddAttribute(70, "min", GetMinStartDateAsString());
        formBuilder.AddAttribute(71, "max", GetMaxStartDateAsString());
        // The date is also checked on focus loss, because typed values can fall outside the min
        // and max attributes.
        formBuilder.AddAttribute<FocusEventArgs>(72, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, ValidateStartDate));
        formBuilder.AddAttribute(73, "value", BindConverter.FormatValue(_calendar.StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // Manual two-way binding. The value is written and parsed as yyyy-MM-dd in the invariant
        // culture, which is the format an HTML date input uses regardless of the user's locale.
        formBuilder.AddAttribute<ChangeEventArgs>(74, "onchange", EventCallback.Factory.CreateBinder(this, (DateOnly? value) => _calendar.StartDate = value, _calendar.StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // Tells the renderer that onchange updates the value attribute, so a later re-render does
        // not overwrite what the user typed.
        formBuilder.SetUpdatesAttributeName("value");
        formBuilder.CloseElement();
        formBuilder.OpenComponent<ValidationMessage<DateOnly?>>(76);
        formBuilder.AddComponentParameter(77, "id", "start-date-validation");
        formBuilder.AddComponentParameter(78, "class", "pt-2");
        formBuilder.AddComponentParameter(79, "For", (Expression<Func<DateOnly?>>)(() => _calendar.StartDate));
        formBuilder.CloseComponent();
        formBuilder.CloseElement();

        formBuilder.OpenElement(81, "div");
        formBuilder.AddAttribute(82, "class", "eds-form-group");
        formBuilder.OpenElement(83, "div");
        formBuilder.AddAttribute(84, "class", "eds-form-group-header");
        formBuilder.OpenElement(85, "label");
        formBuilder.AddAttribute(86, "class", "block eds-input__label");
        formBuilder.AddAttribute(87, "for", "end-date");
        formBuilder.AddContent(88, Languages.General.General.EndDate);
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        // Read-only display of the derived end date. PeriodsListing changes it, not the user.
        formBuilder.OpenComponent<InputDate<DateOnly?>>(90);
        formBuilder.AddComponentParameter(91, "id", "end-date");
        formBuilder.AddComponentParameter(92, "class", "eds-input eds-read-only pl-[9px]");
        formBuilder.AddComponentParameter(93, "DisplayName", Languages.General.General.EndDate);
        formBuilder.AddComponentParameter(94, "readonly", "true");
        formBuilder.AddComponentParameter(95, "Value", _endDateToDisplay);
        formBuilder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => _endDateToDisplay = value));
        formBuilder.AddComponentParameter(97, "ValueExpression", (Expression<Func<DateOnly?>>)(() => _endDateToDisplay));
        formBuilder.CloseComponent();
        formBuilder.CloseElement();

        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.CloseElement();

        formBuilder.OpenElement(99, "div");
        formBuilder.AddAttribute(100, "id", "periods");
        formBuilder.AddAttribute(101, "class", "mb-4");
        formBuilder.OpenElement(102, "h2");
        formBuilder.AddAttribute(103, "class", "m-0 mt-4");
        formBuilder.AddContent(104, Languages.Features.CustomCalendars.CustomCalendars.Periods);
        formBuilder.CloseElement();
        formBuilder.OpenComponent<ValidationMessage<List<CalendarPeriod>>>(106);
        formBuilder.AddComponentParameter(107, "id", "periods-validation");
        formBuilder.AddComponentParameter(108, "class", "pt-2");
        // Shows the validation errors reported for the Periods list, such as an empty list.
        formBuilder.AddComponentParameter(109, "For", (Expression<Func<List<CalendarPeriod>>>)(() => _calendar.Periods));
        formBuilder.CloseComponent();
        formBuilder.CloseElement();
      }));
      pageBuilder.CloseComponent();

      // PeriodsListing edits the calendar and the period selection. The three callbacks copy its
      // changes back into this page's fields, so the preview and the end-date field re-render with
      // them.
      pageBuilder.OpenComponent<PeriodsListing>(111);
      pageBuilder.AddComponentParameter(112, "EndDateToDisplayChanged", EventCallback.Factory.Create<DateOnly?>(this, UpdateEndDate));
      pageBuilder.AddComponentParameter(113, "Calendar", _calendar);
      pageBuilder.AddComponentParameter(114, "CalendarChanged", EventCallback.Factory.Create<CustomCalendar>(this, value => _calendar = value));
      pageBuilder.AddComponentParameter(115, "SelectedPeriods", _selectedPeriods);
      pageBuilder.AddComponentParameter(116, "SelectedPeriodsChanged", EventCallback.Factory.Create<List<CalendarPeriod>>(this, value => _selectedPeriods = value));
      pageBuilder.CloseComponent();

      pageBuilder.CloseElement();
      pageBuilder.CloseElement();

      pageBuilder.OpenElement(118, "div");
      pageBuilder.AddAttribute(119, "class", "flex-1 w-3/5 2xl:w-1/2 pl-8 overflow-y-auto overflow-x-hidden pr-8");
      // ShowCalendarView checks that both StartDate and _endDateToDisplay are set, which is what
      // makes the null-forgiving Value reads below valid.
      if (ShowCalendarView())
      {
        pageBuilder.OpenComponent<CalendarView>(120);
        pageBuilder.AddComponentParameter(121, "StartDate", _calendar.StartDate!.Value);
        pageBuilder.AddComponentParameter(122, "EndDate", _endDateToDisplay!.Value);
        // The preview receives only each period's end date. Periods are marked by where they end.
        pageBuilder.AddComponentParameter(123, "PeriodEndDates", _calendar.Periods.Select(p => p.EndDate).ToList());
        pageBuilder.AddComponentParameter(124, "SelectedPeriods", _selectedPeriods);
        pageBuilder.CloseComponent();
      }
      else
      {
        pageBuilder.OpenElement(125, "div");
        pageBuilder.AddAttribute(126, "class", "mb-2 3xl:w-10/12 w-11/12");
        pageBuilder.OpenElement(127, "eds-info-message");
        pageBuilder.AddAttribute(128, "status", "info");
        pageBuilder.AddAttribute(129, "display", "block");
        pageBuilder.AddAttribute(130, "message", Languages.Features.CustomCalendars.CustomCalendars.EmptyCalendarPreviewText);
        pageBuilder.CloseElement();
        pageBuilder.CloseElement();
      }
      pageBuilder.CloseElement();

      pageBuilder.CloseElement();
      pageBuilder.CloseElement();

      pageBuilder.OpenElement(132, "div");
      pageBuilder.AddAttribute(133, "class", "flex eds-control-region py-4 px-8 justify-between");
      pageBuilder.OpenElement(134, "div");
      pageBuilder.AddAttribute(135, "class", "space-x-4");
      pageBuilder.OpenElement(136, "button");
      pageBuilder.AddAttribute(137, "id", "save-calendar");
      pageBuilder.AddAttribute(138, "class", "eds-button eds-button--prominent");
      pageBuilder.AddAttribute(139, "disabled", ButtonsDisabled);
      // The Save button sits outside the EditForm, and the form attribute ties it to the form's id
      // so that it still submits and triggers validation.
      pageBuilder.AddAttribute(140, "form", EditCalendarFormId);
      pageBuilder.AddAttribute(141, "type", "submit");
      pageBuilder.AddContent(142, SaveMessage);
      pageBuilder.CloseElement();
      pageBuilder.OpenElement(144, "button");
      pageBuilder.AddAttribute(145, "id", "cancel");
      pageBuilder.AddAttribute(146, "class", "eds-button");
      pageBuilder.AddAttribute<MouseEventArgs>(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToListing));
      pageBuilder.AddAttribute(148, "type", "submit");
      pageBuilder.AddAttribute(149, "aria-label", Languages.General.General.Cancel);
      pageBuilder.AddContent(150, Languages.General.General.Cancel);
      pageBuilder.CloseElement();
      pageBuilder.CloseElement();
      pageBuilder.OpenElement(152, "button");
      pageBuilder.AddAttribute(153, "id", "delete-calendar");
      pageBuilder.AddAttribute(154, "class", "eds-button");
      pageBuilder.AddAttribute(155, "disabled", ButtonsDisabled);
      // Delete runs a reference check first (DeleteClicked), and only then opens the confirmation
      // modal.
      pageBuilder.AddAttribute<MouseEventArgs>(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteClicked));
      pageBuilder.AddAttribute(157, "type", "button");
      pageBuilder.AddContent(158, Languages.General.General.Delete);
      pageBuilder.CloseElement();
      pageBuilder.CloseElement();

      // The modal's Enabled is bound to _isDeleting: DeleteClicked opens it, and DeleteConfirmed
      // or the modal itself closes it. CanAction keeps the confirm action disabled until
      // CanDeleteCalendar holds.
      pageBuilder.OpenComponent<ActionModal>(160);
      pageBuilder.AddComponentParameter(161, "CanAction", CanDeleteCalendar);
      pageBuilder.AddComponentParameter(162, "OnAction", EventCallback.Factory.Create(this, DeleteConfirmed));
      pageBuilder.AddComponentParameter(163, "ActioningMessage", DeletionActionMessage);
      pageBuilder.AddComponentParameter(164, "ActionMessage", DeletionMessage);
      pageBuilder.AddComponentParameter(165, "ModalClass", "max-w-[60%]");
      pageBuilder.AddComponentParameter(166, "Enabled", _isDeleting);
      pageBuilder.AddComponentParameter(167, "EnabledChanged", EventCallback.Factory.Create<bool>(this, value => _isDeleting = value));
      pageBuilder.AddAttribute(168, "ChildContent", (RenderFragment)(modalBuilder =>
      {
        modalBuilder.OpenElement(169, "div");
        modalBuilder.AddAttribute(170, "class", "p-6 bg-white rounded-t overflow-x-hidden");
        modalBuilder.OpenElement(171, "h2");
        modalBuilder.AddContent(172, Languages.General.General.ConfirmDeletion);
        modalBuilder.CloseElement();
        modalBuilder.OpenElement(174, "p");
        // Puts the calendar's name into the question by replacing the literal {{calendarName}}
        // placeholder.
        modalBuilder.AddContent(175, Languages.Features.CustomCalendars.CustomCalendars.DeletionQuestion.Replace("{{calendarName}}", _calendar.Name));
        modalBuilder.CloseElement();

        // Warnings and replacement options appear only when the reference check returned data with
        // at least one reference.
        if (_dataForCalendarReplacement is not null && !NoReplacementNeeded)
        {
          modalBuilder.OpenElement(176, "div");
          modalBuilder.AddAttribute(177, "class", "mt-5");
          modalBuilder.OpenElement(178, "eds-info-message");
          modalBuilder.AddAttribute(179, "status", "warning");
          modalBuilder.AddAttribute(180, "display", "block");
          modalBuilder.AddAttribute(181, "message", MessageToDisplayWhenDeleting);
          modalBuilder.CloseElement();
          modalBuilder.CloseElement();

          // The frequency and replacement controls need the feature flag and fewer than 50
          // references. When the count is too high, only the warning shows, and deletion stays
          // blocked.
          if (_improveCalendarDeletion && !CalendarHasTooManyUsages)
          {
            modalBuilder.OpenElement(182, "div");
            modalBuilder.AddAttribute(183, "class", "eds-form-group pt-2");
            modalBuilder.OpenComponent<Enable.Design.Forms.Select<int>>(184);
            modalBuilder.AddComponentParameter(185, "label", Languages.General.General.Frequency);
            modalBuilder.AddComponentParameter(186, "class", "eds-input");
            modalBuilder.AddComponentParameter(187, "Name", "frequency");
            modalBuilder.AddComponentParameter(188, "SelectedOption", _selectedFrequency);
            // Changing the frequency clears any chosen replacement calendar, so a selection made
            // under one frequency is not carried over.
            modalBuilder.AddComponentParameter(189, "SelectOptionChanged", EventCallback.Factory.Create<string>(this, OnFrequencyTypeChange));
            modalBuilder.AddComponentParameter(190, "Value", _selectedFrequency);
            modalBuilder.AddComponentParameter(191, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _selectedFrequency = value));
            modalBuilder.AddComponentParameter(192, "ValueExpression", (Expression<Func<int>>)(() => _selectedFrequency));
            modalBuilder.AddAttribute(193, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
              // Each option's value is the dictionary key, so the chosen key is bound back into
              // _selectedFrequency as an int.
              foreach (var frequency in _frequencies)
              {
                optionsBuilder.OpenElement(194, "option");
                optionsBuilder.AddAttribute(195, "value", frequency.Key);
                optionsBuilder.AddContent(196, frequency.Value.GetDisplayName());
                optionsBuilder.CloseElement();
              }
            }));
            modalBuilder.CloseComponent();
            modalBuilder.CloseElement();

            // A replacement calendar is chosen only for the custom-calendar frequency. For other
            // frequencies, CalendarReplacementIsValid is already true.
            if (SelectedFrequencyIsCustomCalendar)
            {
              modalBuilder.OpenComponent<Listing<GetSettingsHierarchyDirectReferencesCountRequest.Calendar>>(197);
              modalBuilder.AddComponentParameter(198, "Items", _dataForCalendarReplacement.Calendars);
              // Single-row selection, so SelectedCalendarChanged receives at most one calendar,
              // which matches the Count == 1 check.
              modalBuilder.AddComponentParameter(199, "SingleSelectRow", true);
              modalBuilder.AddComponentParameter(200, "TableClass", "eds-table w-[calc(100%+4rem)] replacement-calendars");
              modalBuilder.AddComponentParameter(201, "DivContainingTableClass", "mb-8");
              modalBuilder.AddComponentParameter(202, "SelectedItemsChanged", EventCallback.Factory.Create<List<GetSettingsHierarchyDirectReferencesCountRequest.Calendar>>(this, SelectedCalendarChanged));
              modalBuilder.AddComponentParameter(203, "NoItemsText", "No customer calendars to replace this one with");
              modalBuilder.AddComponentParameter(204, "Sortable", true);
              modalBuilder.AddAttribute(205, "Columns", (RenderFragment)(columnsBuilder =>
              {
                columnsBuilder.OpenComponent<ListingColumn<GetSettingsHierarchyDirectReferencesCountRequest.Calendar>>(206);
                columnsBuilder.AddComponentParameter(207, "class", "fs-exclude");
                columnsBuilder.AddComponentParameter(208, "Field", (Expression<Func<GetSettingsHierarchyDirectReferencesCountRequest.Calendar, object>>)(calendar => calendar.Name));
                columnsBuilder.AddComponentParameter(209, "Title", Languages.General.General.Name);
                columnsBuilder.AddComponentParameter(210, "Alignment", Alignment.Left);
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<ListingColumn<GetSettingsHierarchyDirectReferencesCountRequest.Calendar>>(212);
                columnsBuilder.AddComponentParameter(213, "Field", (Expression<Func<GetSettingsHierarchyDirectReferencesCountRequest.Calendar, object>>)(calendar => calendar.StartDate));
                columnsBuilder.AddComponentParameter(214, "Title", Languages.General.General.StartDate);
                columnsBuilder.AddComponentParameter(215, "DateFormat", "MMM d, yyyy");
                columnsBuilder.AddComponentParameter(216, "Alignment", Alignment.Left);
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<ListingColumn<GetSettingsHierarchyDirectReferencesCountRequest.Calendar>>(218);
                columnsBuilder.AddComponentParameter(219, "Field", (Expression<Func<GetSettingsHierarchyDirectReferencesCountRequest.Calendar, object>>)(calendar => calendar.EndDate));
                columnsBuilder.AddComponentParameter(220, "Title", Languages.General.General.EndDate);
                columnsBuilder.AddComponentParameter(221, "DateFormat", "MMM d, yyyy");
                columnsBuilder.AddComponentParameter(222, "Alignment", Alignment.Left);
                columnsBuilder.CloseComponent();
              }));
              modalBuilder.CloseComponent();
            }
          }
        }

        modalBuilder.CloseElement();
      }));
      pageBuilder.CloseComponent();
    }));
    builder.CloseComponent();
  }

  protected override async Task OnInitializedAsync()
  {
    // When there is no id, the page navigates to the listing.
    if (!CalendarId.HasValue)
    {
      NavigateToListing();
    }

    // OneOff is removed from the replacement frequency options. The key is the enum's integer value
    // as a string, which matches how the options are keyed when they are rendered.
    _frequencies.Remove(((int)GenerationFrequency.OneOff).ToString());
    
    // Marks this page in the shared breadcrumb trail, under the config section.
    BreadcrumbsState.SetCurrentPage(
      Languages.General.Breadcrumbs.EditCustomCalendar,
      Languages.General.Breadcrumbs.Config);
    
    // The feature flag lookup and the calendar fetch run at the same time. Awaiting both before
    // reading Result means Result never blocks.
    var improveCalendarDeletionTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ImproveCustomCalendarDeletion);
    var getCalendarTask = GetCustomCalendar();
    
    await Task.WhenAll(getCalendarTask, improveCalendarDeletionTask);
    
    _improveCalendarDeletion = improveCalendarDeletionTask.Result;
  }

  protected override async Task OnParametersSetAsync()
  {
    // Runs on every parameter change. Until a tenant arrives, there is nothing to check.
    if (ActiveTenant != null)
    {
      // Only the first tenant seen is stored. If the active tenant later changes, the page sends
      // the user to the new tenant's home page instead of editing a calendar loaded under the old
      // one.
      _cachedTenantKey ??= ActiveTenant.Id;

      if (_cachedTenantKey != ActiveTenant.Id)
      {
        NavigateToHomePage();
        return;
      }

      await GetPermissions();
    }
  }

  private async Task GetPermissions()
  {
    // Fetches permissions for the current tenant again on every parameter set, so a tenant switch
    // or role change is checked each time.
    var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
    // Only platform and tenant admins may stay on this page; every other user type is sent to the
    // tenant home page.
    var tenantUser = permissions.UserType is UserType.PlatformAdmin or UserType.TenantAdmin;
    if (!tenantUser)
    {
      NavigateToHomePage();
    }
  }

  private async Task GetCustomCalendar()
  {
    // On success the loaded calendar replaces the empty default. On failure a toast is raised and
    // the page returns to the listing.
    var result = await Mediator.Send(new GetCustomCalendarRequest(CalendarId.GetValueOrDefault()));

    if (result.IsSuccess && result.Payload is not null)
    {
      _calendar = result.Payload;
      // The displayed end date is the latest period end date, which anchors the ten-year window.
      _endDateToDisplay = _calendar.Periods.Max(p => p.EndDate);
      _isLoading = false;
    }
    else
    {
      ToastService.RaiseError(Languages.Features.CustomCalendars.CustomCalendars.CustomCalendarNotFoundMessage);
      NavigateToListing();
    }
  }

  private async Task SaveCalendar()
  {
    // Returns without saving when there is no tenant.
    if (ActiveTenant is null) return;

    // Disables the buttons and changes the Save label until the request finishes. The flag is
    // cleared on both the success and the error path.
    _isSaving = true;

    // Sends the whole edited calendar under the route id. On success, the page returns to the
    // listing.
    var saveRequest = new SaveCustomCalendarRequest(CalendarId.GetValueOrDefault(), _calendar);
    var result = await Mediator.Send(saveRequest);

    if (result.IsSuccess)
    {
      ToastService.RaiseSuccess(Languages.Features.CustomCalendars.CustomCalendars.CustomCalendarSavedMessage);
      NavigateToListing();
    }
    else
    {
      ToastService.RaiseError(Languages.Features.CustomCalendars.CustomCalendars.ErrorSavingCustomCalendar);
    }

    _isSaving = false;
  }

  private async Task DeleteConfirmed()
  {
    var potentialCalendarPeriodId = CalendarId;
    
    if (potentialCalendarPeriodId is null)
    {
      return;
    }
    
    // A replacement calendar id is sent only with the flag on. It is the single selected row, or
    // null.
    var replacementCalendar = _improveCalendarDeletion
      ? _replacementCalendars?.FirstOrDefault()?.Id
      : null;

    // A new frequency is sent only when the flag is on and references exist, because with no
    // linked settings there is nothing to move.
    var newFrequency = _improveCalendarDeletion && !NoReplacementNeeded
      ? (GenerationFrequency?)_selectedFrequency
      : null;

    var deleteResult = await Mediator.Send(new DeleteCustomCalendarRequest(CalendarId!.Value, newFrequency, replacementCalendar));

    if (deleteResult.IsSuccess)
    {
      ToastService.RaiseSuccess(Languages.Features.CustomCalendars.CustomCalendars.CalendarDeleteSuccessMessage);
      NavigateToListing();
    }
    else
    {
      ToastService.RaiseError(Languages.Features.CustomCalendars.CustomCalendars.UnableToDeleteCalendarMessage);
    }

    // Resetting these closes the modal and forces a fresh reference check on the next Delete
    // click, so stale counts are never reused.
    _isDeleting = false;
    _dataForCalendarReplacement = null;
    _referenceCheckSuccessful = false;
  }

  /// <summary>
  /// Called on focus loss. It applies two clamps in order. First, a start after the earliest period
  /// end is pulled back to that end, and the method returns. Second, a start more than ten years
  /// before the last period end is raised to exactly ten years before it, with a warning. Example:
  /// if the last period ends on a given day of year Y, a start in Y−12 becomes the same day in
  /// Y−10.
  /// </summary>
  private void ValidateStartDate()
  {
    var maxStartDate = GetMaxStartDate();
    if (maxStartDate is not null && _calendar.StartDate > maxStartDate)
    {
      _calendar.StartDate = maxStartDate;
      return;
    }

    if (_endDateToDisplay is not null && _calendar.StartDate < _endDateToDisplay.Value.AddYears(-10))
    {
      ToastService.RaiseWarning(Languages.Features.CustomCalendars.CustomCalendars.TenYearLimit);
      _calendar.StartDate = _endDateToDisplay.Value.AddYears(-10);
    }
  }

  private async Task DeleteClicked()
  {
    // Disables the buttons during the lookup and clears any earlier result, so CanDeleteCalendar
    // cannot pass on stale data.
    _checkingCalendarReferences = true;
    _referenceCheckSuccessful = false;
    var result = await Mediator.Send(new GetSettingsHierarchyDirectReferencesCountRequest(CalendarId.GetValueOrDefault()));

    if (result.IsSuccess)
    {
      // Stores the reference count and the candidate replacement calendars for the modal.
      _dataForCalendarReplacement = result.Payload;
      _referenceCheckSuccessful = true;
    }
    else
    {
      ToastService.RaiseError(Languages.Features.CustomCalendars.CustomCalendars.FailedToRetrieveReferences);
    }

    // The modal opens even when the lookup failed. In that case _referenceCheckSuccessful stays
    // false, and the confirm action stays disabled.
    _isDeleting = true;
    _checkingCalendarReferences = false;
  }

  /// <summary>
  /// Callback from PeriodsListing when the latest period end changes.
  /// </summary>
  private void UpdateEndDate(DateOnly? newEndDate)
  {
    _endDateToDisplay = newEndDate;
  }

  /// <summary>
  /// The earliest period end date is the latest allowed start date, since the calendar cannot start
  /// after its first period ends. Returns null when there are no periods.
  /// </summary>
  private DateOnly? GetMaxStartDate()
  {
    return _calendar.Periods.Count > 0 ? _calendar.Periods.Min(p => p.EndDate) : null;
  }
  
  private string GetMaxStartDateAsString()
  {
    // Formats the bound as yyyy-MM-dd for the date input's max attribute, or falls back to an
    // empty string when there are no periods.
    return GetMaxStartDate() is null ? String.Empty : GetMaxStartDate()!.Value.ToString("yyyy-MM-dd");
  }

  private string GetMinStartDateAsString()
  {
    // The lower bound is ten years before the latest period end. It falls back to an empty string
    // when no end date is known.
    return _endDateToDisplay is null ? String.Empty : _endDateToDisplay.Value.AddYears(-10).ToString("yyyy-MM-dd");
  }

  private bool ShowCalendarView()
  {
    // The preview needs a start date, at least one period, and a start inside the ten-year window.
    // Otherwise the info message is shown instead.
    return _calendar.StartDate is not null && CalendarIsWithinTenYearLimit() && _calendar.Periods.Count > 0;
  }

  private bool CalendarIsWithinTenYearLimit()
  {
    // Strictly later than ten years before the end date. A start exactly ten years earlier does
    // not count as inside the window here.
    return _endDateToDisplay is not null && _calendar.StartDate > _endDateToDisplay.Value.AddYears(-10);
  }

  /// <summary>
  /// Receives the listing's single-row selection. CalendarReplacementIsValid needs exactly one
  /// item.
  /// </summary>
  private void SelectedCalendarChanged(List<GetSettingsHierarchyDirectReferencesCountRequest.Calendar> calendars)
  {
    _replacementCalendars = calendars;
  }

  /// <summary>
  /// Clears the replacement choice whenever the frequency select changes.
  /// </summary>
  private void OnFrequencyTypeChange()
  {
    _replacementCalendars = null;
  }

  private void NavigateToHomePage()
  {
    // Client-side navigation to the tenant's root. It adds a history entry and does not reload the
    // page.
    NavManager.NavigateTo($"/{TenantIdentifier}", forceLoad: false, replace: false);
  }

  private void NavigateToListing()
  {
    // Client-side navigation to this tenant's calendar listing.
    NavManager.NavigateTo($"/{TenantIdentifier}/calendars", forceLoad: false, replace: false);
  }
}
