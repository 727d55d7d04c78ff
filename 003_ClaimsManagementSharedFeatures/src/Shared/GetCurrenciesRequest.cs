/*
 * Parameterless MediatR request answered with an array of currency code and symbol pairs.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Shared;

public record GetCurrenciesRequest : IRequest<Result<GetCurrenciesRequest.Currency[]>>
{

	public record Currency(string Code, string Symbol);


	public const string RouteTemplate = "api/currencies";
}
