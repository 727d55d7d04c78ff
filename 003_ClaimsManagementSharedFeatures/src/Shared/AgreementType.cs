/*
 * Lists the agreement kinds, each linked by its attribute to a localized display name in the
 * shared resources.
 */
using Enable.EnumDisplayName;
using SharedResources = ClaimsManagement.Languages.General.Shared;

namespace ClaimsManagement.Shared.Features.Shared;

public enum AgreementType
{
    [EnumDisplayName(nameof(SharedResources.ProgramLine), typeof(SharedResources))]
    ProgramLine,
    
    /// <summary>
    /// The member Spa takes its text from the resource entry spelled SPA.
    /// </summary>
    [EnumDisplayName(nameof(SharedResources.SPA), typeof(SharedResources))]
    Spa,
    
    [EnumDisplayName(nameof(SharedResources.Promotion), typeof(SharedResources))]
    Promotion
    
}
