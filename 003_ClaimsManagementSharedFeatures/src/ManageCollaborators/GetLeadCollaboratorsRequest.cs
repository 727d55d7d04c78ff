using MediatR;

namespace ClaimsManagement.Shared.Features.ManageCollaborators;

/// <summary>
/// Request to get lead collaborators for a payer or trading partner
/// </summary>
public record GetLeadCollaboratorsRequest(Guid TradingPartnerId) : IRequest<Result<Guid[]>>
{
    /// <summary>
    /// The route for this request
    /// </summary>
    public const string RouteTemplate = "api/collaborators/{tradingPartnerId}/leads";

    /// <summary>
    /// Must match the placeholder in the route template exactly. For example, "abc" gives
    /// "api/collaborators/abc/leads". The id is inserted as given, with no escaping.
    /// </summary>
    private const string RouteTemplateParameter = "{tradingPartnerId}";

    /// <summary>
    /// Gets a route for a specific trading partner id
    /// </summary>
    public static string GetRoute(string tradingPartnerId) =>
        RouteTemplate.Replace(RouteTemplateParameter, tradingPartnerId);
}
