using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.ManageCollaborators;

/// <summary>
/// Request to save lead collaborators to the server
/// </summary>
public record SaveLeadCollaboratorsRequest(
    Guid TradingPartnerId,
    IEnumerable<Guid> UserIds) : IRequest<Result<bool, string>>
{
    /// <summary>
    /// The route for this request
    /// </summary>
    public const string RouteTemplate = "api/collaborators/{tradingPartnerId}";

    /// <summary>
    /// This route is the same path as the get collaborators route, so the two requests are told
    /// apart only by the HTTP method used. The placeholder must match the template text for the
    /// replace to work.
    /// </summary>
    private const string RouteTemplateParameter = "{tradingPartnerId}";

    /// <summary>
    /// Gets a route for a specific trading partner id
    /// </summary>
    public static string GetRoute(string tradingPartnerId) =>
        RouteTemplate.Replace(RouteTemplateParameter, tradingPartnerId);
}

/// <summary>
/// Validator for the save request
/// </summary>
public class SaveLeadCollaboratorsRequestValidator : AbstractValidator<SaveLeadCollaboratorsRequest>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public SaveLeadCollaboratorsRequestValidator()
    {
        // NotEmpty rejects both a null list and an empty one, so at least one lead must be sent.
        // Duplicate ids and empty Guid values are not checked here.
        RuleFor(x => x.UserIds)
            .NotEmpty()
            .WithMessage(Languages.Features.ManageCollaborators.ManageCollaborators.UsersIsEmpty);
    }
}
