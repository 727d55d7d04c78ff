using MediatR;

namespace ClaimsManagement.Shared.Features.ManageCollaborators;

/// <summary>
/// Request to get all collaborators for a payer or trading partner
/// </summary>
public record GetCollaboratorsRequest(Guid TradingPartnerId) : IRequest<Result<GetCollaboratorsRequest.Collaborator[]>>
{
    /// <summary>
    /// The route for this request
    /// </summary>
    public const string RouteTemplate = "api/collaborators/{tradingPartnerId}";

    /// <summary>
    /// Must match the placeholder text in the route template exactly. Otherwise the replace in
    /// GetRoute finds nothing and returns the template unchanged. For example, "abc" gives
    /// "api/collaborators/abc".
    /// </summary>
    private const string RouteTemplateParameter = "{tradingPartnerId}";

    /// <summary>
    /// Gets a route for a specific trading partner id
    /// </summary>
    public static string GetRoute(string tradingPartnerId) =>
        RouteTemplate.Replace(RouteTemplateParameter, tradingPartnerId);

    /// <summary>
    /// Represents a collaborator
    /// </summary>
    public record Collaborator(Guid Id, string Name, string Email);
}
