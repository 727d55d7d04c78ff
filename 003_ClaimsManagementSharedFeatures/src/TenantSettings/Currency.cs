/*
 * Tenant currency with identifier, code, description and a flag marking the default one.
 */
namespace ClaimsManagement.Shared.Features.TenantSettings;

public class Currency
{
	public Guid Id { get; set; }

	public string Code { get; set; } = string.Empty;

	public bool Default { get; set; }

	public string Description { get; set; } = string.Empty;
}
