/*
 * Request that saves tenant settings; its validator checks them only through the nested settings
 * validator.
 */
using ClaimsManagement.Languages.Features.TenantSettings;
using FluentValidation;
using MediatR;

namespace ClaimsManagement.Shared.Features.TenantSettings;

public record SaveSettingsRequest(TenantSettingsToSave TenantSettings) : IRequest<Result>
{
	public const string RouteTemplate = "api/tenant-settings";
}

public class SaveSettingsRequestValidator : AbstractValidator<SaveSettingsRequest>
{
	public SaveSettingsRequestValidator()
	{
		// FluentValidation does not run child validators on null, so a null TenantSettings passes
		// this check.
		RuleFor(x => x.TenantSettings)
			.SetValidator(new TenantSettingsToSave.TenantSettingsToSaveValidator());
	}
}
