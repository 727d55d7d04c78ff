/*
 * Holds the fields a user sets when creating a permission group, with no Id yet, and validates
 * them. Every property is settable after construction. DefaultPermissionGroup gives a blank
 * starting value, and PermissionGroupValidator checks the name and the trading-partner choice.
 */
using ClaimsManagement.Languages.Features.PermissionGroups.Shared;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.Permissions;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup;

public class PermissionGroup(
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
    /// The property is expression-bodied, so each read builds a new instance and edits never leak
    /// between callers. The blank group fails validation because its name is empty and it has no
    /// trading partners while the all-partners flag is off.
    /// </summary>
    public static PermissionGroup DefaultPermissionGroup => new (string.Empty, false, PermissionType.Read, [], [], [], false, null, null, false);

    public class PermissionGroupValidator : AbstractValidator<PermissionGroup>
    {
        public PermissionGroupValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage(General.NameIsEmpty);

            // This rule runs apart from NotEmpty. A 101-character name yields only this error, and
            // an empty name yields only NameIsEmpty.
            RuleFor(x => x.Name)
                .MaximumLength(100)
                .WithMessage(PermissionGroupsShared.NameCannotBeLongerThan100Characters);

            // Reads the whole group: false with an empty list fails, false with one partner
            // passes, and true passes whatever the list holds. The error is reported against
            // HasAccessToAllTradingPartners.
            RuleFor(x => x.HasAccessToAllTradingPartners)
                .Must(
                    (permissionGroup, hasAccessToAllTradingPartners) =>
                        hasAccessToAllTradingPartners || permissionGroup.TradingPartners.Any())
                .WithMessage(PermissionGroupsShared.TradingPartnerMustBeSelected);
        }
    }
}
