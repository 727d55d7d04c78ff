/*
 * MediatR request to create a permission group, answered with a Result holding a Guid. Its
 * validator hands the wrapped group to PermissionGroupValidator.
 */
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.PermissionGroups.CreatePermissionGroup;

public record CreatePermissionGroupRequest(PermissionGroup PermissionGroup) : IRequest<Result<Guid>>
{
    public const string RouteTemplate = "api/create-permission-group";
}

public class CreatePermissionGroupRequestValidator : AbstractValidator<CreatePermissionGroupRequest>
{
    public CreatePermissionGroupRequestValidator()
    {
        // FluentValidation does not run a child validator on a null property.
        RuleFor(x => x.PermissionGroup)
            .SetValidator(new PermissionGroup.PermissionGroupValidator());
    }
}
