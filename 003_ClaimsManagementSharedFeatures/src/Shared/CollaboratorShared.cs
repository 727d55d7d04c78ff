/*
 * Holds eight claim statuses in one static list; the readonly field fixes the reference, not the
 * contents.
 */
namespace ClaimsManagement.Shared.Features.Shared;

public static class CollaboratorShared
{
	public static readonly List<ClaimStatus> AllowedStatuses = new()
	{
		ClaimStatus.Open,
		ClaimStatus.Queried,
		ClaimStatus.Closed,
		ClaimStatus.ReadyToPost,
		ClaimStatus.Settled,
		ClaimStatus.Posted,
		ClaimStatus.OnHold,
		ClaimStatus.ReadyToAllocate,
	};
}
