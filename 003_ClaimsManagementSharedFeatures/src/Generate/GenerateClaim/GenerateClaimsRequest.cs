/*
 * Defines a MediatR request that generates claims from criteria and returns a result holding a
 * list of Guids. Its validator applies the criteria rules to the nested Criteria.
 */
namespace ClaimsManagement.Shared.Features.Generate.GenerateClaim;

using FluentValidation;
using MediatR;

public record GenerateClaimsRequest(
    ClaimGenerationCriteria Criteria
) : IRequest<Result<List<Guid>>>
{
    public const string RouteTemplate = "api/generate-claims";
}

public class GenerateClaimsRequestValidator : AbstractValidator<GenerateClaimsRequest>
{
    public GenerateClaimsRequestValidator()
    {
        RuleFor(x => x.Criteria)
            .SetValidator(new ClaimGenerationCriteria.ClaimGenerationCriteriaValidator());
    }
}
