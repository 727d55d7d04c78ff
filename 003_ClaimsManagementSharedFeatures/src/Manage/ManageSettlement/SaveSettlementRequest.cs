/*
 * Request to save a settlement at a fixed route, plus a validator that hands checking of the
 * settlement to its own validator.
 */
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Manage.ManageSettlement;

public record SaveSettlementRequest(SettlementToSave Settlement) : IRequest<Result>
{
    public const string RouteTemplate = "api/save-settlement";
}

public class SaveSettlementRequestValidator : AbstractValidator<SaveSettlementRequest>
{
    public SaveSettlementRequestValidator()
    {
        // All rules for the settlement's fields live in the nested SettlementToSave validator, not
        // here.
        RuleFor(x => x.Settlement).SetValidator(new SettlementToSave.SettlementToSaveValidator());
    }
}
