/*
 * Parameterless MediatR request for settlements, sharing the HomeData response type with the
 * claims request.
 */
namespace ClaimsManagement.Shared.Features.Home.Settlements {
  using ClaimsManagement.Shared.Features.Home.Shared;

  using MediatR;

  public record SettlementsHomeDataRequest : IRequest <Result <HomeData>> {
    public const string RouteTemplate = "api/settlements-home";
  }
}
