/*
 * Holds settlement data submitted for saving, with the same shape as the claim save model: basic
 * info, a tenant id and a set of agreements. A nested validator requires a name and at least one
 * agreement.
 */
using ClaimsManagement.Languages.General;
using ManageClaimTexts = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using FluentValidation;
using System.Collections.Generic;
using System.Linq;

namespace ClaimsManagement.Shared.Features.Manage.ManageSettlement;

public class SettlementToSave: ClaimOrSettlementBasicInfo
{
    public HashSet<Agreement> Agreements { get; set; } = new();
    public SettlementToSave() { }
    public SettlementToSave(Guid id,
        string name,
        Guid tenantId,
        Guid tradingPartnerId,
        IEnumerable<Agreement> agreements)
    {
        Id = id;
        Name = name;
        TenantId = tenantId;
        TradingPartnerId = tradingPartnerId;
        // Converting to a HashSet keeps one copy of any agreements that compare equal.
        Agreements = agreements.ToHashSet();
    }
    public Guid TenantId { get; set; }
    public class SettlementToSaveValidator : AbstractValidator<SettlementToSave>
    {
        public SettlementToSaveValidator()
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage(General.NameIsEmpty);
            // NotEmpty fails on both a null set and an empty one.
            RuleFor(x => x.Agreements).NotEmpty().WithMessage(ManageClaimTexts.AgreementsIsEmpty);
        }
    }
}
