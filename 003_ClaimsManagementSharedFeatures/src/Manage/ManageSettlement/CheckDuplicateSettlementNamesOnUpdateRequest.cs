/*
 * Request carrying a settlement being updated, answered with a boolean result and addressed by a
 * fixed route.
 */
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Manage.ManageSettlement;

public record CheckDuplicateSettlementNamesOnUpdateRequest(SettlementToSave Settlement) : IRequest<Result<bool>>
{
    public const string RouteTemplate = "api/check-duplicate-settlement-names-on-update";
}
