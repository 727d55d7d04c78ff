/*
 * Checks the GetPermissionMode extension: an activity event maps to its permission mode, and a
 * user type value, which has no mode of its own, maps to None.
 */
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Tests.Shared;

public class ActivityLinksTests
{
    [Fact]
    public void An_event_links_by_its_permission_mode_and_a_value_without_one_has_none()
    {
        Assert.Equal(PermissionMode.Settlements, ActivityLogEvent.SettlementPosted.GetPermissionMode());
        Assert.Equal(PermissionMode.None, UserType.User.GetPermissionMode());
    }
}
