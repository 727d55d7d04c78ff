/*
 * Settings read back for a tenant. Every list starts empty, so an instance built without arguments
 * has no null collections.
 */
namespace ClaimsManagement.Shared.Features.TenantSettings;

public class TenantSettings
{
	public TenantSettings()
	{
	}

	public TenantSettings(
		bool enableAutoScheduling,
		List<Currency> currencies,
		List<string> additionalErpOutputColumns,
		List<TaxCodeAndRate> taxCodesAndRates,
		List<string> categories)
	{
		EnableAutoScheduling = enableAutoScheduling;
		// The caller's lists are stored by reference, not copied, so later edits to them show
		// through here.
		Currencies = currencies;
		AdditionalErpOutputColumns = additionalErpOutputColumns;
		TaxCodesAndRates = taxCodesAndRates;
		Categories = categories;
	}

	public bool EnableAutoScheduling { get; set; }

	public List<Currency> Currencies { get; set; } = new();

	public List<string> AdditionalErpOutputColumns { get; set; } = new();

	public List<TaxCodeAndRate> TaxCodesAndRates { get; set; } = new();

	public List<string> Categories { get; set; } = new();
}
