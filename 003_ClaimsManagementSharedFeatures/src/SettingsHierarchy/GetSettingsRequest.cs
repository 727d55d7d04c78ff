/*
 * Defines a MediatR query for settings selected by trading partner, agreement type and subtype,
 * answered with a Result that wraps one settings record; the nested records give that response its
 * shape.
 */
using ClaimsManagement.Shared.Features.Shared;

using MediatR;

namespace ClaimsManagement.Shared.Features.SettingsHierarchy;
/// <summary>
/// TradingPartnerId and AgreementType may be null, but AgreementSubType is not nullable and must
/// always be given.
/// </summary>
public record GetSettingsRequest(Guid? TradingPartnerId, AgreementType? AgreementType, AgreementSubType AgreementSubType)
  : IRequest<Result<GetSettingsRequest.SettingsWithInheritedValues>>
{
    public const string RouteTemplate = "api/settings-hierarchy";

    /// <summary>
    /// Each setting appears twice, once as its own value and once as a matching ToInherit field of
    /// the same type.
    /// </summary>
    public record SettingsWithInheritedValues(
      Guid? Id, SchedulingValues SchedulingValues, SchedulingValues SchedulingValuesToInherit, SelectedTax? Tax, SelectedTax? TaxToInherit,
      Dictionary<string, string>? ErpOutputColumns, Dictionary<string, string>? ErpOutputColumnsToInherit, Guid? Workflow,
      Guid? WorkflowToInherit, bool? ApprovalType, bool? ApprovalTypeToInherit, bool? RequiresPosting, bool? RequiresPostingToInherit,
      Granularity Granularity, Granularity GranularityToInherit);

    public record SchedulingValues(GenerationFrequency Frequency, int GracePeriod, GroupingLevel? GroupingLevel, Guid? ClaimCalendar);

    public record Granularity(GranularityLevel GranularityLevel, string? DimensionGranularity);
}
