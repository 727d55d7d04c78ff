/*
 * Request listing agreements that may be added to a settlement, using the ids already on it and an
 * optional search term.
 */
using ClaimsManagement.Shared.Features.Manage.Shared;

namespace ClaimsManagement.Shared.Features.Manage.ManageSettlement;

public record GetValidAgreementsToAddToSettlementRequest : IRequest<Result<Agreement[]>>
{
    public const string RouteTemplate = "api/get-agreements-to-add-to-settlement";
    /// <summary>
    /// Starts as an empty list, so callers can add ids without first creating it.
    /// </summary>
    public List<string> AgreementIdsOnSettlement { get; set; } = [];
    public Guid SettlementId { get; set; } = new();
    /// <summary>
    /// Nullable, so a request may be sent with no search term at all.
    /// </summary>
    public string? SearchTerm { get; set; }
}
