/*
 * Holds one entry's configuration values, and most value-type fields are nullable so a value can
 * be left unset. An instance can be built empty and filled through the setters, or given all
 * fifteen values at once through the constructor. SaveSettingsRequest carries it to be saved, and
 * SettingsValidator checks it first; an unset GracePeriod, for example, passes that check.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.SettingsHierarchy;

public class Settings
{
    /// <summary>
    /// Lets an instance be created without arguments and then filled through the property setters.
    /// </summary>
    public Settings()
    {
        
    }

    public Settings(Guid? id, Guid? tradingPartnerId, AgreementType? agreementType, 
    GetTenantDetailsRequest.AgreementSubType agreementSubType, GenerationFrequency? frequency, int? gracePeriod, 
    GroupingLevel? groupingLevel, SelectedTax selectedTax, Dictionary<string, string> erpHeaderValues,
    bool? preApprovalRequired, Guid? workflow, 
    Guid? claimCalendar, bool? postingRequired, GranularityLevel? granularityLevel, 
    string dimensionGranularity)
    {
        Id = id;
        TradingPartnerId = tradingPartnerId;
        AgreementType = agreementType;
        AgreementSubType = agreementSubType;
        Frequency = frequency;
        GracePeriod = gracePeriod;
        GroupingLevel = groupingLevel;
        SelectedTax = selectedTax;
        ErpHeaderValues = erpHeaderValues;
        PreApprovalRequired = preApprovalRequired;
        Workflow = workflow;
        // The claimCalendar argument is stored in CustomCalendar, so match this parameter by this
        // mapping rather than by name.
        CustomCalendar = claimCalendar;
        PostingRequired = postingRequired;
        GranularityLevel = granularityLevel;
        DimensionGranularity = dimensionGranularity;
    }
    public Guid? Id { get; set; }
    public Guid? TradingPartnerId { get; set; }
    public AgreementType? AgreementType { get; set; }
    public GetTenantDetailsRequest.AgreementSubType AgreementSubType { get; set; }
    public GenerationFrequency? Frequency { get; set; }
    public int? GracePeriod { get; set; }
    public GroupingLevel? GroupingLevel { get; set; }
    public SelectedTax SelectedTax { get; set; }
    public Dictionary<string, string>? ErpHeaderValues { get; set; }
    public bool? PreApprovalRequired { get; set; }
    public Guid? Workflow { get; set; }
    public Guid? CustomCalendar { get; set; }
    public bool? PostingRequired { get; set; }
    public GranularityLevel? GranularityLevel  { get; set; }
    public string DimensionGranularity { get; set; }
}
