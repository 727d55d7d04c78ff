// Stands in for the backend's status groupings: which claim/settlement statuses count as outstanding.
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Server.Store;

public static class ClaimStatusGroups
{
    /// <summary>
    /// Raised and not yet settled: the home "outstanding" tiles and carousels count these (Draft and
    /// Scheduled are not raised yet; Settled is done).
    /// </summary>
    public static readonly IReadOnlySet<ClaimStatus> Outstanding = new HashSet<ClaimStatus>
    {
        ClaimStatus.Open,
        ClaimStatus.Queried,
        ClaimStatus.OnHold,
        ClaimStatus.Closed,
        ClaimStatus.ReadyToPost,
        ClaimStatus.Posted,
        ClaimStatus.ReadyToAllocate,
    };
}
