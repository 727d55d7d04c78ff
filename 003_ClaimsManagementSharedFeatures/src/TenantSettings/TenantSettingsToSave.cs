/*
 * Settings a tenant submits for saving, together with a nested FluentValidation validator that
 * limits list sizes, string lengths, duplicates and the tax rate range. Unlike the read model, it
 * names the default currency by id instead of carrying a currency list. Each failure message comes
 * from Settings.
 */
using ClaimsManagement.Languages.Features.TenantSettings;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.TenantSettings;

public class TenantSettingsToSave
{
	public TenantSettingsToSave()
	{
	}

	public bool EnableAutoScheduling { get; set; }

	public Guid DefaultCurrencyId { get; set; }

	public List<string> AdditionalErpOutputColumns { get; set; } = new();

	public List<TaxCodeAndRate> TaxCodesAndRates { get; set; } = new();

	public List<string> Categories { get; set; } = new();

	public class TenantSettingsToSaveValidator : AbstractValidator<TenantSettingsToSave>
	{
		public TenantSettingsToSaveValidator()
		{
			// The count itself is compared, so eleven columns fail while ten pass.
			RuleFor(x => x.AdditionalErpOutputColumns.Count)
				.LessThanOrEqualTo(10)
				.WithMessage(Settings.MaxErpOutputColumns);

			// Distinct uses ordinal, case-sensitive string equality, so "Tax" and "tax" count as
			// different columns.
			RuleFor(x => x.AdditionalErpOutputColumns)
				.Must(x => x.Distinct().Count() == x.Count)
				.WithMessage(Settings.DuplicateErpColumn);

			RuleFor(x => x.AdditionalErpOutputColumns)
				.Must(x => !x.Any(s => s.Length > 20))
				.WithMessage(Settings.MaxLengthErpColumn);

			RuleFor(x => x.TaxCodesAndRates.Count)
				.LessThanOrEqualTo(10)
				.WithMessage(Settings.MaxTaxCodesAndRates);

			// Only codes are compared, so two entries with the same code and different rates still
			// fail.
			RuleFor(x => x.TaxCodesAndRates)
				.Must(x => x.Select(s => s.Code).ToList().Distinct().Count() == x.Count)
				.WithMessage(Settings.DuplicateTaxCodes);

			RuleFor(x => x.TaxCodesAndRates)
				.Must(x => !x.Any(s => s.Code.Length > 20))
				.WithMessage(Settings.MaxLengthTaxCode);

			// Both ends are inclusive: a rate of 0 or 100 passes, while 100.01 fails.
			RuleFor(x => x.TaxCodesAndRates)
				.Must(x => !x.Any(s => s.Rate is < 0 or > 100))
				.WithMessage(Settings.TaxRateOutOfRange);
                
			RuleFor(x => x.Categories)
				.Must(x => !x.Any(s => s.Length > 50))
				.WithMessage(Settings.MaxLengthCategory);

			RuleFor(x => x.Categories)
				.Must(x => x.Distinct().Count() == x.Count)
				.WithMessage(Settings.DuplicateCategory);
		}
	}
}
