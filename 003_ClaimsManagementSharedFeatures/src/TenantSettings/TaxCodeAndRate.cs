/*
 * Tax code with a percentage rate; the annotations mirror the 20-character and 0 to 100 limits in
 * the save validator.
 */
using System.ComponentModel.DataAnnotations;

namespace ClaimsManagement.Shared.Features.TenantSettings;

public class TaxCodeAndRate
{
	public TaxCodeAndRate(string code, decimal rate)
	{
		Code = code;
		Rate = rate;
	}

	[Required]
	[StringLength(20)]
	public string Code { get; set; }

	[Required]
	[Range(0d, 100d)]
	public decimal Rate { get; set; }
}
