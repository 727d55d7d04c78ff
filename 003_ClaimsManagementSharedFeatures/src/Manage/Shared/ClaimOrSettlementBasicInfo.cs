/*
 * ClaimOrSettlementBasicInfo holds the id, trading partner id and name of a claim or settlement.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared
{
    public class ClaimOrSettlementBasicInfo
    {
        public Guid Id { get; set; }
        public Guid TradingPartnerId { get; set; }
        public string Name { get; set; } = string.Empty;

        public ClaimOrSettlementBasicInfo()
        {
        }
    }
}
