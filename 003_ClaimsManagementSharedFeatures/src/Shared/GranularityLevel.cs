/*
 * Chooses between agreement-level and dimension-level granularity, each with a localized display
 * name from the shared resources.
 */
using Enable.EnumDisplayName;
using SharedResources = ClaimsManagement.Languages.General.Shared;

namespace ClaimsManagement.Shared.Features.Shared;

public enum GranularityLevel
{
    [EnumDisplayName(nameof(SharedResources.Agreement), typeof(SharedResources))]
    Agreement,
    
    [EnumDisplayName(nameof(SharedResources.Dimension), typeof(SharedResources))]
    Dimension
}
