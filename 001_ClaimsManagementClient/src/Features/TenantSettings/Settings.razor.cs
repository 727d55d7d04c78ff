/*
 * Code-behind for the tenant settings page, limited to platform and tenant admins. Three feature
 * flags are read once on initialisation; each time parameters are set with a cascaded tenant,
 * permissions are checked and the settings are fetched through the mediator into the editable
 * _settings object and a currency lookup. Add and remove handlers validate input and change the
 * lists inside _settings, raising a toast warning when they reject something. Nothing is persisted
 * until SaveSettings sends the whole _settings object, and _isSaving drives the disabled buttons
 * and the save label meanwhile.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Client.State;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.TenantSettings;
using static ClaimsManagement.Shared.Features.TenantSettings.CheckIfCategoryIsInUseOnAnAgreementRequest;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;

namespace ClaimsManagement.Client.Features.TenantSettings;

using Languages = ClaimsManagement.Languages.Features.TenantSettings.Settings;

[Authorize]
[Route("/{TenantIdentifier}/settings")]
public partial class Settings
{
    [Inject] IFeatureFlagService FeatureFlagService { get; set; }
    [Inject] BreadcrumbsState BreadcrumbsState { get; set; }
    [Inject] NavigationManager NavManager { get; set; }
    [Inject] IPermissionsService PermissionsService { get; set; }
    [Inject] IMediator Mediator { get; set; }
    [Inject] EnableToastService ToastService { get; set; }
    /// <summary>
    /// While this is null, OnParametersSetAsync loads nothing and SaveSettings does nothing.
    /// </summary>
    [CascadingParameter] public TenantSettingMapping? ActiveTenant { get; set; }
    [Parameter] public string? TenantIdentifier { get; set; }

    bool _isLoading;
    bool _isSaving;

    /// <summary>
    /// Feature flag values, set once in OnInitializedAsync and not refreshed on later parameter
    /// changes.
    /// </summary>
    bool _configurableErpColumns;
    bool _enableAutoScheduler;
    bool _categories;

    /// <summary>
    /// Replaced on each successful load in GetTenantSettings, which discards any unsaved edits.
    /// </summary>
    TenantSettingsToSave _settings = new();
    Dictionary<Guid, Currency> _currencies = new();

    /// <summary>
    /// Pending input values, cleared after a successful add.
    /// </summary>
    string _newErpOutputColumn = string.Empty;
    string _newTaxRateAsString = string.Empty;
    string _newTaxCode = string.Empty;
    string _newCategory = string.Empty;
    bool SaveButtonDisabled => ActiveTenant == null || _isSaving;

    /// <summary>
    /// The cap of ten matches the count check in AddAdditionalColumn, so the button and the handler
    /// agree.
    /// </summary>
    bool AddErpColumnButtonDisabled => _isSaving || _settings.AdditionalErpOutputColumns.Count >= 10;

    bool AddTaxCodeButtonDisabled => _isSaving || _settings.TaxCodesAndRates.Count >= 10;

    string SaveMessage => !_isSaving ? ClaimsManagement.Languages.General.General.Save : ClaimsManagement.Languages.General.General.Saving;

    protected override async Task OnInitializedAsync()
    {
        BreadcrumbsState.SetCurrentPage(ClaimsManagement.Languages.General.Breadcrumbs.Settings, ClaimsManagement.Languages.General.Breadcrumbs.Config);

        // All three lookups start before any is awaited, so they run concurrently; Result below
        // doesn't block because WhenAll has already completed them.
        var configurableErpColumnsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.ConfigurableErpColumns);
        var enableAutoSchedulerTask = FeatureFlagService.IsEnabled(FeatureFlagNames.EnableAutoScheduler);
        var categoriesTask = FeatureFlagService.IsEnabled(FeatureFlagNames.Categories);

        await Task.WhenAll(
            configurableErpColumnsTask,
            enableAutoSchedulerTask,
            categoriesTask);

        _configurableErpColumns = configurableErpColumnsTask.Result;
        _enableAutoScheduler = enableAutoSchedulerTask.Result;
        _categories = categoriesTask.Result;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Stays true across both awaits below, so the loading state covers the permission check
        // and the settings fetch.
        _isLoading = true;
        if (ActiveTenant != null)
        {
            await GetPermissions();
            // Runs after GetPermissions whatever its outcome, since NavigateToHome doesn't return
            // from this method.
            await GetTenantSettings();
        }
        _isLoading = false;
    }

    async Task GetPermissions()
    {
        var permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
        var userType = permissions.UserType;
        // Only platform and tenant admins stay on the page; every other user type is sent to the
        // tenant home.
        if (userType != UserType.PlatformAdmin && userType != UserType.TenantAdmin)
        {
            NavigateToHome();
        }
    }

    void NavigateToHome() => NavManager.NavigateTo($"/{TenantIdentifier}");

    void RemoveAdditionalColumn(string column)
    {
        _settings.AdditionalErpOutputColumns.Remove(column);
    }

    /// <summary>
    /// Rejects, in order: empty input, ten columns already present, more than 20 characters, an
    /// exact existing match. Example: with ten columns present, any non-empty name gets the
    /// MaxErpOutputColumns warning and the list is unchanged. An accepted value is stored trimmed.
    /// </summary>
    void AddAdditionalColumn(string column)
    {
        if (String.IsNullOrEmpty(column))
        {
            ToastService.RaiseWarning(Languages.ErpColumnEmpty);
            return;
        }

        if (_settings.AdditionalErpOutputColumns.Count >= 10)
        {
            ToastService.RaiseWarning(Languages.MaxErpOutputColumns);
            return;
        }

        if (_newErpOutputColumn.Length > 20)
        {
            ToastService.RaiseWarning(Languages.MaxLengthErpColumn);
            return;
        }

        if (_settings.AdditionalErpOutputColumns.Contains(_newErpOutputColumn))
        {
            ToastService.RaiseWarning(Languages.DuplicateErpColumn);
            return;
        }

        _settings.AdditionalErpOutputColumns.Add(column.Trim());
        _newErpOutputColumn = string.Empty;
    }

    /// <summary>
    /// Same checks as AddAdditionalColumn but with a 50-character limit and no count cap.
    /// </summary>
    void AddCategory(string category)
    {
        if (String.IsNullOrEmpty(category))
        {
            ToastService.RaiseWarning(Languages.CategoryEmpty);
            return;
        }

        if (_newCategory.Length > 50)
        {
            ToastService.RaiseWarning(Languages.MaxLengthCategory);
            return;
        }

        if (_settings.Categories.Contains(_newCategory))
        {
            ToastService.RaiseWarning(Languages.DuplicateCategory);
            return;
        }

        _settings.Categories.Add(category.Trim());
        _newCategory = string.Empty;
    }

    void RemoveTaxCodeAndRate(TaxCodeAndRate taxCodeAndRate)
    {
        _settings.TaxCodesAndRates.Remove(taxCodeAndRate);
    }

    void RemoveCategory(string category)
    {
        _settings.Categories.Remove(category);
    }

    /// <summary>
    /// The mediator asks whether any agreement uses the category; it is removed only when the
    /// request succeeds and reports it unused. Because the method is async void, the caller can't
    /// await it, so the removal is rendered through the explicit StateHasChanged call.
    /// </summary>
    async void AttemptDeleteCategory(string categoryName)
    {
        var response = await Mediator.Send(new CheckIfCategoryIsInUseOnAnAgreementRequest(categoryName));
        if (response.IsSuccess)
        {
            if (response.Payload.CategoryInUse)
            {
                ToastService.RaiseWarning(Languages.UnableToDeleteCategory);
            }
            else
            {
                RemoveCategory(categoryName);
                StateHasChanged();
            }

        }
        else
        {
            ToastService.RaiseError(Languages.UnableToDeleteCategoryTryAgain);
        }
    }

    void TryAddTaxCodeAndRate(String code, String rate)
    {
        var newTaxCodeAndRateIfValidated = ValidateTaxCodeAndRate(code, rate);
        if (newTaxCodeAndRateIfValidated != null)
        {
            AddTaxCodesAndRatesToSettings(newTaxCodeAndRateIfValidated);
        }
    }

    /// <summary>
    /// Returns null after warning on the first failed check, so at most one toast appears per
    /// attempt.
    /// </summary>
    TaxCodeAndRate? ValidateTaxCodeAndRate(string code, string rate)
    {
        if (String.IsNullOrEmpty(code))
        {
            ToastService.RaiseWarning(Languages.TaxCodeEmpty);
            return null;
        }

        if (String.IsNullOrEmpty(rate))
        {
            ToastService.RaiseWarning(Languages.TaxRateEmpty);
            return null;
        }

        if (_settings.TaxCodesAndRates.Count >= 10)
        {
            ToastService.RaiseWarning(Languages.MaxTaxCodesAndRates);
            return null;
        }

        // Only the code is trimmed; the length and duplicate checks use the trimmed value, and the
        // duplicate check compares codes exactly, case included.
        code = code.Trim();
        if (code.Length > 20)
        {
            ToastService.RaiseWarning(Languages.MaxLengthTaxCode);
            return null;
        }

        var codeAlreadyExists = _settings.TaxCodesAndRates.Any(o => o.Code == code);
        if (codeAlreadyExists)
        {
            ToastService.RaiseWarning(Languages.DuplicateTaxCodes);
            return null;
        }

        // NumberStyles.Any with the invariant culture accepts whitespace, signs and thousands
        // separators, so "1,000" parses to 1000 and then fails the range check. The rounding test
        // rejects more than four decimal places: "12.34567" rounds to 12.3457, which differs, so
        // it is refused, while "12.5" passes.
        var isValidRateAsDecimal = Decimal.TryParse(rate, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal rateAsDecimal);
        if (!isValidRateAsDecimal || rateAsDecimal != Math.Round(rateAsDecimal, 4))
        {
            ToastService.RaiseWarning(Languages.TaxRateInvalidDecimal);
            return null;
        }

        // Both bounds are inclusive: "0" and "100" are accepted, "-0.5" is refused.
        var rateOutOfRange = rateAsDecimal < 0 || rateAsDecimal > 100;
        if (rateOutOfRange)
        {
            ToastService.RaiseWarning(Languages.TaxRateOutOfRange);
            return null;
        }

        return new TaxCodeAndRate(code, rateAsDecimal);
    }

    /// <summary>
    /// Clears both pending inputs only after the pair is added.
    /// </summary>
    void AddTaxCodesAndRatesToSettings(TaxCodeAndRate newTaxCodeAndRate)
    {
        _settings.TaxCodesAndRates.Add(newTaxCodeAndRate);
        _newTaxRateAsString = string.Empty;
        _newTaxCode = string.Empty;
    }

    async Task GetTenantSettings()
    {
        var result = await Mediator.Send(new GetSettingsRequest());
        if (result.IsSuccess)
        {
            // The default currency is the single one flagged Default; with none flagged the id is
            // Guid.Empty, and SingleOrDefault throws if more than one is flagged.
            _settings = new TenantSettingsToSave
            {
                EnableAutoScheduling = result.Payload.EnableAutoScheduling,
                DefaultCurrencyId = result.Payload.Currencies.SingleOrDefault(c => c.Default)?.Id ?? Guid.Empty,
                AdditionalErpOutputColumns = result.Payload.AdditionalErpOutputColumns,
                TaxCodesAndRates = result.Payload.TaxCodesAndRates,
                Categories = result.Payload.Categories
            };
            // ToDictionary throws if two currencies share an Id.
            _currencies = result.Payload.Currencies.ToDictionary(k => k.Id, v => v);
        }
        else
        {
            // On failure the previous _settings and _currencies are kept.
            ToastService.RaiseError(Languages.UnableToRetrieveSettings);
        }
    }

    async Task SaveSettings()
    {
        if (ActiveTenant != null)
        {
            // Disables the save and add buttons and switches the label to Saving until the request
            // finishes.
            _isSaving = true;

            var response = await Mediator.Send(
            new SaveSettingsRequest(_settings));
            if (response.IsSuccess)
            {
                ToastService.RaiseSuccess(Languages.SettingsSavedMessage);
            }
            else
            {
                ToastService.RaiseError(Languages.SettingsFailedToSavedMessage);
            }

            // Reset after both success and failure responses.
            _isSaving = false;
        }
    }
}
