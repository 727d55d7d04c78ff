/*
 * Pairs a tax code with its decimal rate; both stay settable after construction.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared;

public class SelectedTax
{
	public SelectedTax(string code, decimal rate)
	{
		Code = code;
		Rate = rate;
	}

	public string Code { get; set; }
	public decimal Rate { get; set; }
}
