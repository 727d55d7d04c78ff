/*
 * Defines two MediatR requests that carry the same settlement generation criteria: one returns
 * whether generating would produce duplicate settlement names, the other generates settlements and
 * returns their ids.
 */
namespace ClaimsManagement.Shared.Features.Generate.GenerateSettlement
{
    using System;
    using System.Collections.Generic;
    using FluentValidation;
    using MediatR;

    public record CheckDuplicateSettlementNamesOnGenerateRequest(
        SettlementGenerationCriteria Criteria) : IRequest<Result<bool>>
    {
        public const string RouteTemplate = "api/check-duplicate-settlement-names-on-generate";
    }

    public record GenerateSettlementsRequest(
        SettlementGenerationCriteria Criteria) : IRequest<Result<List<Guid>>>
    {
        public const string RouteTemplate = "api/generate-settlements";
    }

    public class GenerateSettlementsRequestValidator : AbstractValidator<GenerateSettlementsRequest>
    {
        public GenerateSettlementsRequestValidator()
        {
            // Only the generate request is validated here, and it reuses the criteria's nested
            // validator, so any change to that validator applies to this request too.
            RuleFor(x => x.Criteria).SetValidator(new SettlementGenerationCriteria.SettlementGenerationCriteriaValidator());
        }
    }
}
