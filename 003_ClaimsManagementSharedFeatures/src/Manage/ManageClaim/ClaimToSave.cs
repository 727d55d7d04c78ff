/*
 * Holds claim data submitted for saving. It combines the basic claim or settlement info with a
 * tenant id and a set of agreements. A nested FluentValidation validator requires a non-empty name
 * and at least one agreement.
 */
using ClaimsManagement.Languages.General;
using ManageClaimTexts = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using FluentValidation;
using System.Collections.Generic;
using System.Linq;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim;

public class ClaimToSave: ClaimOrSettlementBasicInfo
{
    public HashSet<Agreement> Agreements { get; set; } = new();
    public ClaimToSave() { }
    public ClaimToSave(Guid id,
        string name,
        Guid tenantId,
        Guid tradingPartnerId,
        IEnumerable<Agreement> agreements)
    {
        Id = id;
        Name = name;
        TenantId = tenantId;
        TradingPartnerId = tradingPartnerId;
        // ToHashSet keeps one copy of any agreements that compare equal, by whatever equality
        // Agreement defines.
        Agreements = agreements.ToHashSet();
    }
    public Guid TenantId { get; set; }
    public class ClaimToSaveValidator : AbstractValidator<ClaimToSave>
    {
        public ClaimToSaveValidator()
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage(General.NameIsEmpty);
            // NotEmpty on a collection fails for a null set as well as an empty one.
            RuleFor(x => x.Agreements).NotEmpty().WithMessage(ManageClaimTexts.AgreementsIsEmpty);
        }
    }
}
