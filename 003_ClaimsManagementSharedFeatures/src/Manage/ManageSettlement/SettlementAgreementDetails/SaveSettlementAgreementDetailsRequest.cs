/*
 * Saves one agreement's ERP column values, and optionally a selected tax, within a settlement. The
 * request validator delegates to the nested model validator. That validator requires a non-empty
 * settlement id and agreement id, and caps every column value at 100 characters.
 */
using MediatR;
using FluentValidation;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ManageClaimTexts = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

namespace ClaimsManagement.Shared.Features.Manage.ManageSettlement.SettlementAgreementDetails;

public record SaveSettlementAgreementDetailsRequest(
    SettlementAgreementDetailsModel SettlementAgreementDetails) : IRequest<Result>
{
    public const string RouteTemplate = "api/save-settlement-erp-column-values";
}

public class SettlementAgreementDetailsModelValidator: AbstractValidator<SaveSettlementAgreementDetailsRequest>
{
    public SettlementAgreementDetailsModelValidator()
    {
        RuleFor(x=>x.SettlementAgreementDetails).SetValidator(new SettlementAgreementDetailsModel.SettlementAgreementDetailsModelValidator());
    }
}

public class SettlementAgreementDetailsModel
{
    public SettlementAgreementDetailsModel(Guid settlementId, string agreementId, Dictionary<string, string> erpColumnValues, SelectedTax? selectedTax = null)
    {
        SettlementId = settlementId;
        AgreementId = agreementId;
        ErpColumnValues = erpColumnValues;
        SelectedTax = selectedTax;
    }

    public Guid SettlementId { get; set; }
    public string AgreementId { get; set; }
    public Dictionary<string, string> ErpColumnValues { get; set; }
    public SelectedTax? SelectedTax { get; set; }

    public class SettlementAgreementDetailsModelValidator: AbstractValidator<SettlementAgreementDetailsModel>
    {
        public SettlementAgreementDetailsModelValidator()
        {
            RuleFor(x => x.SettlementId).Must(x => x != Guid.Empty);
            // Only the exact empty string is rejected, so a whitespace-only id passes this check.
            RuleFor(x => x.AgreementId).Must(x => x != string.Empty);
            // A value of 100 characters passes and one of 101 fails. An empty dictionary passes,
            // since All is true when there are no values.
            RuleFor(x => x.ErpColumnValues).Must(c => c.Values.All(cv => cv.Length <= 100)).WithMessage(ManageClaimTexts.HeaderValueMustBeShorterThan100);
        }
    }
}
