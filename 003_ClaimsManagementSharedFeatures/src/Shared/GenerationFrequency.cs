/*
 * Lists the generation frequencies, each linked to a localized display name in the shared
 * resources.
 */
using Enable.EnumDisplayName;
using SharedResources = ClaimsManagement.Languages.General.Shared;

namespace ClaimsManagement.Shared.Features.Shared;

public enum GenerationFrequency
{
    [EnumDisplayName(nameof(SharedResources.Monthly), typeof(SharedResources))]
    Monthly,
    
    [EnumDisplayName(nameof(SharedResources.Quarterly), typeof(SharedResources))]
    Quarterly,
    
    [EnumDisplayName(nameof(SharedResources.Biannually), typeof(SharedResources))]
    Biannually,
    
    [EnumDisplayName(nameof(SharedResources.Annually), typeof(SharedResources))]
    Annually,
    
    [EnumDisplayName(nameof(SharedResources.OneOff), typeof(SharedResources))]
    OneOff,
    
    /// <summary>
    /// UseCustomCalendar is the frequency that several AutoSchedulerFailedReason cases refer to:
    /// this frequency chosen without a calendar id, a calendar that does not exist, or one that
    /// does not cover the full period.
    /// </summary>
    [EnumDisplayName(nameof(SharedResources.UseCustomCalendar), typeof(SharedResources))]
    UseCustomCalendar
    
}
