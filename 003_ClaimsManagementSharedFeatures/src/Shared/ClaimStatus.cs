/*
 * Lists the states a claim can take, each linked to a localized display name in the shared
 * resources.
 */
using Enable.EnumDisplayName;
using SharedResources = ClaimsManagement.Languages.General.Shared;

namespace ClaimsManagement.Shared.Features.Shared;

public enum ClaimStatus
{
    /// <summary>
    /// Members get implicit integer values from 0 in declaration order, so Draft is 0 and OnHold is
    /// 9; inserting or reordering members shifts the value of every member after the change.
    /// </summary>
    [EnumDisplayName(nameof(SharedResources.Draft), typeof(SharedResources))]
    Draft,
    
    [EnumDisplayName(nameof(SharedResources.Open), typeof(SharedResources))]
    Open,
    
    [EnumDisplayName(nameof(SharedResources.Closed), typeof(SharedResources))]
    Closed,
    
    [EnumDisplayName(nameof(SharedResources.Queried), typeof(SharedResources))]
    Queried,
    
    [EnumDisplayName(nameof(SharedResources.Scheduled), typeof(SharedResources))]
    Scheduled,
    
    [EnumDisplayName(nameof(SharedResources.ReadyToPost), typeof(SharedResources))]
    ReadyToPost,
    
    [EnumDisplayName(nameof(SharedResources.Posted), typeof(SharedResources))]
    Posted,
    
    [EnumDisplayName(nameof(SharedResources.Settled), typeof(SharedResources))]
    Settled,

    [EnumDisplayName(nameof(SharedResources.ReadyToAllocate), typeof(SharedResources))]
    ReadyToAllocate,

    [EnumDisplayName(nameof(SharedResources.OnHold), typeof(SharedResources))]
    OnHold,
}
