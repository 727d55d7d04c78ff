// Stands in for the backend's tenant-settings API: currencies (one default), ERP columns, taxes, categories, auto scheduling.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.TenantSettings;

namespace ClaimsManagement.Server.Endpoints;

public static class TenantSettingsEndpoints
{
    public static RouteGroupBuilder MapTenantSettingsEndpoints(this RouteGroupBuilder api)
    {
        api.MapGet("tenant-settings", (ApiContext caller, InMemoryStore store) => ApiResults.Ok(store.Read(data =>
        {
            var settings = data.SettingsOf(caller.Tenant);
            var defaultCurrency = data.DefaultCurrencyOf(caller.Tenant);
            return new TenantSettings(
                settings.EnableAutoScheduling,
                settings.Currencies
                    .Select(c => new Currency { Id = c.Id, Code = c.Code, Default = c == defaultCurrency, Description = c.Description })
                    .ToList(),
                [.. settings.AdditionalErpOutputColumns],
                settings.TaxCodesAndRates.Select(t => new TaxCodeAndRate(t.Code, t.Rate)).ToList(),
                settings.Categories.Select(c => c.Name).ToList());
        })))
            .RequireTenant();

        // Admins only. The default currency (feeds user-tenants and the claim detail) must be one of
        // the tenant's currencies; Guid.Empty keeps the current default. Categories keep their ids by name.
        api.MapPut("tenant-settings", (SaveSettingsRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var toSave = request.TenantSettings;
            if (toSave is null || !new SaveSettingsRequestValidator().Validate(request).IsValid)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            return store.Write(data =>
            {
                if (data.UserTypeIn(caller.UserKey, caller.Tenant)?.IsAdmin() != true)
                {
                    return ApiResults.Status(StatusCodes.Status403Forbidden);
                }

                var settings = data.SettingsOf(caller.Tenant);
                if (toSave.DefaultCurrencyId != Guid.Empty)
                {
                    if (settings.Currencies.All(c => c.Id != toSave.DefaultCurrencyId))
                    {
                        return ApiResults.Status(StatusCodes.Status400BadRequest);
                    }

                    settings.Currencies.ForEach(c => c.Default = c.Id == toSave.DefaultCurrencyId);
                }

                settings.EnableAutoScheduling = toSave.EnableAutoScheduling;
                settings.AdditionalErpOutputColumns = [.. toSave.AdditionalErpOutputColumns];
                settings.TaxCodesAndRates = toSave.TaxCodesAndRates.Select(t => new TaxEntity { Code = t.Code, Rate = t.Rate }).ToList();
                settings.Categories = toSave.Categories
                    .Select(name => name.Trim())
                    .Select(name => settings.Categories.FirstOrDefault(c => c.Name == name)
                        ?? new CategoryEntity { Id = Guid.NewGuid(), Name = name })
                    .ToList();
                return ApiResults.Done();
            });
        })
            .RequireTenant();

        // True when any agreement of the tenant (claims or settlements) carries the category.
        api.MapGet("check-category-in-use-request", (string? categoryName, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(new CheckIfCategoryIsInUseOnAnAgreementRequest.CategoryInUseResult(store.Read(data =>
                !string.IsNullOrWhiteSpace(categoryName)
                && data.Agreements.Any(a => a.TenantKey == caller.Tenant
                    && string.Equals(a.Category, categoryName.Trim(), StringComparison.OrdinalIgnoreCase))))))
            .RequireTenant();

        return api;
    }
}
