/*
 * Holds the claim id, agreement id, ERP column values and optional tax selection for a claim, with
 * a nested FluentValidation validator that checks them.
 */
using ClaimsManagement.Languages.Features.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;

namespace ClaimsManagement.Shared.Features.Manage.ManageClaim.ClaimAgreementDetails;

public class ClaimAgreementDetailsModel(Guid claimId, string agreementId, Dictionary<string, string> erpColumnValues, SelectedTax? selectedTax = null)
{
    public Guid ClaimId { get; set; } = claimId;

    public string AgreementId { get; set; } = agreementId;

    public Dictionary<string, string> ErpColumnValues { get; set; } = erpColumnValues;
    public SelectedTax? SelectedTax { get; set; } = selectedTax;

    public class ClaimAgreementDetailsModelValidator : AbstractValidator<ClaimAgreementDetailsModel>
    {
        public ClaimAgreementDetailsModelValidator()
        {
            RuleFor(x => x.ClaimId)
                .Must(x => x != Guid.Empty);

            // Only equality with string.Empty is tested, so whitespace-only ids and null both
            // pass.
            RuleFor(x => x.AgreementId)
                .Must(x => x != string.Empty);

            // This checks only the dictionary values, not the keys: a 100-character value passes
            // and a 101-character value fails. An empty dictionary passes, because All returns
            // true when there are no elements.
            RuleFor(x => x.ErpColumnValues)
                .Must(c => c.Values.All(cv => cv.Length <= 100))
                .WithMessage(ClaimsManagement.Languages.Features.ManageClaim.ManageClaim.HeaderValueMustBeShorterThan100);
        }
    }
}
