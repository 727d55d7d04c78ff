/*
 * Tracks how far a payment has been allocated: not at all, partly or fully.
 */
using Enable.EnumDisplayName;
using SharedResources = ClaimsManagement.Languages.General.Shared;

namespace ClaimsManagement.Shared.Features.Shared;

public enum PaymentStatus
{
    /// <summary>
    /// Unallocated shows the text of the NotAllocated resource entry.
    /// </summary>
    [EnumDisplayName(nameof(SharedResources.NotAllocated), typeof(SharedResources))]
    Unallocated,
    [EnumDisplayName(nameof(SharedResources.PartiallyAllocated), typeof(SharedResources))]
    PartiallyAllocated,
    [EnumDisplayName(nameof(SharedResources.Allocated), typeof(SharedResources))]
    Allocated
}
