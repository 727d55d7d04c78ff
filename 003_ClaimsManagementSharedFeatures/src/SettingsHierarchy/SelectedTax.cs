/*
 * Tax chosen for a settings entry, as a code and its decimal rate.
 */
namespace ClaimsManagement.Shared.Features.SettingsHierarchy;

public record SelectedTax(string Code, decimal Rate);
