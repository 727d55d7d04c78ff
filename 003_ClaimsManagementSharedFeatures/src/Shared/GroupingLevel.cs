/*
 * Lists the grouping choices: no grouping, or grouping by partner, agreement type, agreement
 * subtype, category or trading program.
 */
using ClaimsManagement.Languages.General;
using Enable.EnumDisplayName;
using SharedResources = ClaimsManagement.Languages.General.Shared;

namespace ClaimsManagement.Shared.Features.Shared;

public enum GroupingLevel
{
    /// <summary>
    /// Only DoNotGroup reads its text from the shared resources; the other members use the General
    /// resource class.
    /// </summary>
    [EnumDisplayName(nameof(SharedResources.DoNotGroup), typeof(SharedResources))]
    DoNotGroup,
    [EnumDisplayName(nameof(General.Partner), typeof(General))]
    Partner,
    [EnumDisplayName(nameof(General.AgreementType), typeof(General))]
    AgreementType,
    [EnumDisplayName(nameof(General.AgreementSubType), typeof(General))]
    AgreementSubType,
    [EnumDisplayName(nameof(General.Category), typeof(General))]
    Category,
    [EnumDisplayName(nameof(General.TradingProgram), typeof(General))]
    TradingProgram
}
