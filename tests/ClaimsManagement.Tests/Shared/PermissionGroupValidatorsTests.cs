/*
 * Tests the create and manage permission group validators. The GroupToCreate and GroupToSave
 * aliases separate two different types both named PermissionGroup. A default group must yield the
 * empty-name message and then the trading-partner message. A 101-character name must yield only
 * the length message.
 */
using ClaimsManagement.Languages.Features.PermissionGroups.Shared;
using ClaimsManagement.Languages.General;
using ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup;
using ClaimsManagement.Shared.Features.Permissions;
using FluentValidation;
using GroupToCreate = ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup.PermissionGroup;
using GroupToSave = ClaimsManagement.Shared.Features.PermissionGroups.ManagePermissionGroup.PermissionGroup;

namespace ClaimsManagement.Tests.Shared;

public class PermissionGroupValidatorsTests
{
    /// <summary>
    /// 101 characters, one more than the limit named in the message.
    /// </summary>
    private static readonly string TooLong = new('n', 101);

    [Fact]
    public void Group_needs_a_name_and_a_trading_partner()
    {
        string[] expected = [General.NameIsEmpty, PermissionGroupsShared.TradingPartnerMustBeSelected];

        // The create request wraps a group, and its validator reports the nested group's errors
        // with the same messages as validating a manage group directly.
        Assert.Equal(expected, Errors(new CreatePermissionGroupRequestValidator(), new CreatePermissionGroupRequest(GroupToCreate.DefaultPermissionGroup)));
        Assert.Equal(expected, Errors(new GroupToSave.PermissionGroupValidator(), GroupToSave.DefaultPermissionGroup));
    }

    [Fact]
    public void Group_name_longer_than_100_characters_is_refused()
    {
        // The remaining positional arguments are set so that no rule other than the name length
        // fails; the single-message asserts below depend on that.
        var toCreate = new GroupToCreate(TooLong, true, PermissionType.Read, [], [], [], true, true, false, false);
        var toSave = new GroupToSave(Guid.NewGuid(), TooLong, false, PermissionType.Write, [Guid.NewGuid()], [], [], true, true, false, false);

        Assert.Equal([PermissionGroupsShared.NameCannotBeLongerThan100Characters], Errors(new GroupToCreate.PermissionGroupValidator(), toCreate));
        Assert.Equal([PermissionGroupsShared.NameCannotBeLongerThan100Characters], Errors(new GroupToSave.PermissionGroupValidator(), toSave));
    }

    /// <summary>
    /// Same flattening as in the other validator tests: messages in reported order, so order
    /// matters.
    /// </summary>
    private static string[] Errors<T>(IValidator<T> validator, T model)
        => validator.Validate(model).Errors.Select(e => e.ErrorMessage).ToArray();
}
