/*
 * MediatR request for tenant-level lookup data: decimal tax values keyed by string, extra ERP
 * output column names, program line and promotion subtypes, and workflows keyed by Guid.
 */
using ClaimsManagement.Shared.Features.Shared;
using MediatR;

namespace ClaimsManagement.Shared.Features.SettingsHierarchy;

public record GetTenantDetailsRequest : IRequest<Result<GetTenantDetailsRequest.TenantDetails>>
{
    public const string RouteTemplate = "api/tenant-details";

    public record TenantDetails(
        Dictionary<string, decimal> TaxValues, 
        List<string> AdditionalErpOutputColumns,
        List<AgreementSubType> ProgramLineTypes,
        List<AgreementSubType> PromotionTypes,
        Dictionary<Guid, Workflow> WorkflowGroups);

    public record Workflow(string Name);

    /// <summary>
    /// Each subtype pairs a Guid CosmosId with a numeric SubTypeId; ChannelId is optional.
    /// </summary>
    public record AgreementSubType(Guid CosmosId, int SubTypeId, string Name, Guid? ChannelId);
}
