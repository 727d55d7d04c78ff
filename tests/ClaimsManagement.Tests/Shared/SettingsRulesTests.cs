/*
 * Tests two validators that share the name SaveSettingsRequestValidator: the tenant settings one
 * and the SettingsHierarchy one, reached through the Hierarchy alias. The tenant test is
 * table-driven. Each case takes a fresh valid settings object, breaks exactly one rule by mutating
 * it, and expects exactly that rule's message.
 */
using ClaimsManagement.Shared.Features.TenantSettings;
using General = ClaimsManagement.Languages.General.General;
using Hierarchy = ClaimsManagement.Shared.Features.SettingsHierarchy;
using Text = ClaimsManagement.Languages.Features.TenantSettings.Settings;

namespace ClaimsManagement.Tests.Shared;

public class SettingsRulesTests
{
    /// <summary>
    /// A baseline that passes every rule. Its single entries ("CostCentre", "VAT20", "Grocery") are
    /// what the duplicate cases repeat.
    /// </summary>
    private static TenantSettingsToSave Valid() => new()
    {
        AdditionalErpOutputColumns = ["CostCentre"],
        TaxCodesAndRates = [new("VAT20", 20m)],
        Categories = ["Grocery"],
    };

    [Fact]
    public void Tenant_settings_save_refuses_each_broken_rule_with_its_message()
    {
        var validator = new SaveSettingsRequestValidator();
        (Action<TenantSettingsToSave> Break, string Message)[] cases =
        [
            (s => s.AdditionalErpOutputColumns = [.. Enumerable.Range(1, 11).Select(i => $"C{i}")], Text.MaxErpOutputColumns),
            (s => s.AdditionalErpOutputColumns.Add("CostCentre"), Text.DuplicateErpColumn),
            (s => s.AdditionalErpOutputColumns.Add(new string('c', 21)), Text.MaxLengthErpColumn),
            (s => s.TaxCodesAndRates = [.. Enumerable.Range(1, 11).Select(i => new TaxCodeAndRate($"T{i}", 1m))], Text.MaxTaxCodesAndRates),
            (s => s.TaxCodesAndRates.Add(new("VAT20", 5m)), Text.DuplicateTaxCodes),
            (s => s.TaxCodesAndRates.Add(new(new string('t', 21), 5m)), Text.MaxLengthTaxCode),
            (s => s.TaxCodesAndRates.Add(new("OVER", 100.01m)), Text.TaxRateOutOfRange),
            (s => s.Categories.Add(new string('g', 51)), Text.MaxLengthCategory),
            (s => s.Categories.Add("Grocery"), Text.DuplicateCategory),
        ];

        // The baseline must be valid first; otherwise every case below would carry extra errors
        // and fail for the wrong reason.
        Assert.True(validator.Validate(new SaveSettingsRequest(Valid())).IsValid);
        foreach (var (breakRule, message) in cases)
        {
            // A new object each time, because breakRule mutates the lists in place and one case
            // would otherwise leak into the next.
            var settings = Valid();
            breakRule(settings);
            // Comparing against a one-element array proves the broken rule fires and no other rule
            // does.
            Assert.Equal([message], validator.Validate(new SaveSettingsRequest(settings)).Errors.Select(e => e.ErrorMessage));
        }
    }

    [Fact]
    public void Hierarchy_save_checks_the_grace_period_of_a_node_that_sets_one()
    {
        var validator = new Hierarchy.SaveSettingsRequestValidator();

        // Zero is below the allowed grace period range. The null case below shows the check runs
        // only when a node sets a value.
        var refused = validator.Validate(new Hierarchy.SaveSettingsRequest(new Hierarchy.Settings { GracePeriod = 0 }));

        Assert.Equal([General.GracePeriodOutOfRange], refused.Errors.Select(e => e.ErrorMessage));
        Assert.True(validator.Validate(new Hierarchy.SaveSettingsRequest(new Hierarchy.Settings { GracePeriod = null })).IsValid);
    }
}
