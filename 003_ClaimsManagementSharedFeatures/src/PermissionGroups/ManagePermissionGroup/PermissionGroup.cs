/*
 * Holds an existing permission group, keyed by Id, for editing and saving, and validates it. It
 * repeats the create-side fields and rules in a separate type, so changing one validator leaves
 * the other unchanged. DefaultPermissionGroup gives a blank group, and PermissionGroupValidator
 * checks the name and the trading-partner choice.
 */
using ClaimsManagement.Languages.Features.PermissionGroups.Shared;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.Permissions;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup;

public class PermissionGroup(
    Guid id,
    string name,
    bool hasAccessToAllTradingPartners,
    PermissionType permissionType,
    IEnumerable<Guid> tradingPartners,
    IEnumerable<Guid> users,
    IEnumerable<string> categories,
    bool hasAccessToAllCategories,
    bool? appliesToClaims,
    bool? appliesToSettlements,
    bool includeUncategorisedAgreements)
{
    public Guid Id { get; set; } = id;
    public string Name { get; set; } = name;
    public bool HasAccessToAllTradingPartners { get; set; } = hasAccessToAllTradingPartners;
    public PermissionType PermissionType { get; set; } = permissionType;
    public IEnumerable<Guid> TradingPartners { get; set; } = tradingPartners;
    public IEnumerable<Guid> Users { get; set; } = users;
    public IEnumerable<string> Categories { get; set; } = categories;
    public bool HasAccessToAllCategories { get; set; } = hasAccessToAllCategories;
    public bool? AppliesToClaims { get; set; } = appliesToClaims;
    public bool? AppliesToSettlements { get; set; } = appliesToSettlements;
    public bool IncludeUncategorisedAgreements { get; set; } = includeUncategorisedAgreements;

    /// <summary>
    /// Each read builds a new group with a fresh Guid.NewGuid() Id, so two reads never share an Id.
    /// The blank group still fails validation on its name and its trading partners.
    /// </summary>
    public static PermissionGroup DefaultPermissionGroup => new (Guid.NewGuid(), string.Empty, false, PermissionType.Read, [], [], [], false, null, null, false);

    public class PermissionGroupValidator : AbstractValidator<PermissionGroup>
    {
        public PermissionGroupValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage(General.NameIsEmpty);

            // Null or empty names pass this length check and are caught only by the NotEmpty rule
            // above. A 100-character name passes and a 101-character name fails.
            RuleFor(x => x.Name)
                .MaximumLength(100)
                .WithMessage(PermissionGroupsShared.NameCannotBeLongerThan100Characters);

            // Passes when the flag is true. Otherwise TradingPartners needs at least one element,
            // so false with an empty list fails.
            RuleFor(x => x.HasAccessToAllTradingPartners)
                .Must(
                    (permissionGroup, hasAccessToAllTradingPartners) =>
                        hasAccessToAllTradingPartners || permissionGroup.TradingPartners.Any())
                .WithMessage(PermissionGroupsShared.TradingPartnerMustBeSelected);
        }
    }
}
