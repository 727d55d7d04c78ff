/*
 * Asks whether a category name is used on any agreement; the reply carries one boolean.
 */
using System.Web;
using MediatR;

namespace ClaimsManagement.Shared.Features.TenantSettings;

public record CheckIfCategoryIsInUseOnAnAgreementRequest(string CategoryName) : IRequest<Result<CheckIfCategoryIsInUseOnAnAgreementRequest.CategoryInUseResult>>
{
	public record CategoryInUseResult(bool CategoryInUse);


	public const string RouteTemplate = "api/check-category-in-use-request";
	public static string GetRoute(string categoryName)
	{
		// UrlEncode stops names with spaces or ampersands from breaking the query, e.g. "A & B"
		// becomes A+%26+B.
		return RouteTemplate + $"?categoryName={HttpUtility.UrlEncode(categoryName)}";
	}
}
