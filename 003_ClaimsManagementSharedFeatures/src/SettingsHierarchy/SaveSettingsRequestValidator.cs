/*
 * Validates a SaveSettingsRequest by running SettingsValidator on its Settings property, so every
 * Settings rule applies here too.
 */
using FluentValidation;

namespace ClaimsManagement.Shared.Features.SettingsHierarchy;

public class SaveSettingsRequestValidator : AbstractValidator<SaveSettingsRequest>
{
    public SaveSettingsRequestValidator()
    {
        RuleFor(x => x.Settings).SetValidator(new SettingsValidator());
    }
}
