/*
 * Parameterless MediatR request answered with a Result of HomeData, served at the route constant.
 */
namespace ClaimsManagement.Shared.Features.Home.Claims {
  using ClaimsManagement.Shared.Features.Home.Shared;

  using MediatR;

  public record ClaimsHomeDataRequest : IRequest <Result <HomeData>> {
    public const string RouteTemplate = "api/claims-home";
  }
}
