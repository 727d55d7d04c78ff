/*
 * Pairs an agreement subtype number with an optional channel identifier; both are freely settable.
 */
namespace ClaimsManagement.Shared.Features.Shared;

public class AgreementSubType
{
	public AgreementSubType()
	{
	}

	public AgreementSubType(int subTypeId, Guid? channelId)
	{
		SubTypeId = subTypeId;
		ChannelId = channelId;
	}

	public int SubTypeId { get; set; }
	public Guid? ChannelId { get; set; }
}
