/*
 * Checks a Settings object, and GracePeriod is the only value with a rule.
 */
using General = ClaimsManagement.Languages.General;
using FluentValidation;

namespace ClaimsManagement.Shared.Features.SettingsHierarchy;

public class SettingsValidator : AbstractValidator<Settings>
{
    public SettingsValidator()
    {
        // A null GracePeriod skips the check; 1 and 31 pass, while 0 or 32 fail with the
        // GracePeriodOutOfRange message.
        RuleFor(x => x.GracePeriod)
            .InclusiveBetween(1, 31)
            .WithMessage(General.General.GracePeriodOutOfRange)
            .When(x => x.GracePeriod != null);
    }
}
