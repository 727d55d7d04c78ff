using ClaimsManagement.Shared.Features.AgreementsListing.Shared;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.AgreementsListing.Settlements;

/// <summary>
/// Request to search settlement agreements
/// filter by multiple partners, categories currency, type and status
/// and search by name of reference id
/// </summary>
public class SearchSettlementAgreementsRequest: IRequest<Result<Agreement[]>>
{
    /// <summary>
    /// The route template for the Search Settlement Agreements endpoint.
    /// </summary>
    public const string RouteTemplate = "api/search-settlement-agreements";

    /// <summary>
    /// Gets or sets the search string.
    /// </summary> 
    public string? SearchString { get; set; }
    /// <summary>
    /// Gets or sets the currency code for the settlement agreement.
    /// If this is null, it will retrieve all settlement agreements regardless of the currency code.
    /// </summary>
    public string? CurrencyCode { get; set; }
    /// <summary>
    /// Gets or sets the agreement type.
    /// </summary> 
    public AgreementType? AgreementType { get; set; }
    /// <summary>
    /// Gets or sets the agreement AutoSchedulerStatus.
    /// Use AgreementAutoSchedulerResult to see if there was any failures during automatic processing
    /// </summary> 
    public AgreementAutoSchedulerStatus? AgreementAutoSchedulerStatus { get; set; }
    /// <summary>
    /// Gets or sets the partner IDs.
    /// </summary>
    public List<Guid> PartnerIds { get; set; } = new List<Guid>();
    /// <summary>
    /// Gets or sets the categories.
    /// </summary>
    public List<string> Categories { get; set; } = new List<string>();
    /// <summary>
    /// Gets or sets the reasons from the last AgreementAutoSchedulerResult.
    /// </summary>
    public List<AutoSchedulerFailedReason>? AutoSchedulerFailedReasons { get; set; }
}
