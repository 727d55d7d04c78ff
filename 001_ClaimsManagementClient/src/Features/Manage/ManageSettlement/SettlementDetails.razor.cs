/*
 * Code-behind for a Blazor component that shows a settlement's details and totals. The pre-tax
 * total is the settlement value plus each agreement's adjustment. The tax total is the sum of the
 * tax on each agreement that has a tax selected, and the combined total adds the two. The tax
 * total is recalculated whenever parameters are set and whenever a child reports updated agreement
 * details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClaimsManagement.Client.Helpers;
using static ClaimsManagement.Shared.Features.Layout.TenantSelection.GetUserTenantsRequest;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using Enable.EnumDisplayName;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Manage.ManageSettlement
{
    [Authorize]
    public partial class SettlementDetails : ComponentBase
    {
        /// <summary>
        /// Cached tax total that TotalCombinedValue reads; OnParametersSet and
        /// HandleAgreementDetailsUpdated keep it current.
        /// </summary>
        private decimal _totalTaxValue;

        [Parameter]
        [EditorRequired]
        public ClaimOrSettlementModel SettlementModel { get; set; } = new();

        [Parameter]
        [EditorRequired]
        public bool IsDeletedSettlement { get; set; }

        [Parameter]
        [EditorRequired]
        public bool EnableConfigurableErpColumnsFunctionality { get; set; }

        [Parameter]
        [EditorRequired]
        public bool IsAgreementDetailsEditable { get; set; }

        [Parameter]
        [EditorRequired]
        public bool IsEditingSettlement { get; set; }

        [Parameter]
        [EditorRequired]
        public EventCallback<string> SettlementAgreementIdToRemove { get; set; }

        [Parameter]
        [EditorRequired]
        public EventCallback<ICollection<Agreement>> AddAgreementsToSettlementToSave { get; set; }

        [Parameter]
        public ICollection<Agreement> SettlementAgreements { get; set; }

        [Parameter]
        [EditorRequired]
        public bool ShowSettlementsInsteadOfClaims { get; set; }
        
        /// <summary>
        /// Fallback order is the settlement's own symbol, then the tenant currency, then a pound
        /// sign.
        /// </summary>
        private string CurrencySymbol =>
            SettlementModel.CurrencySymbol ?? TenantCurrency?.Symbol ?? "£";

        [Parameter]
        [EditorRequired]
        public PermissionType UserPermissionType { get; set; }

        [Parameter]
        [EditorRequired]
        public TenantDetails TenantDetails { get; set; }
        
        [Parameter]
        [EditorRequired]
        public DefaultCurrency TenantCurrency { get; set; }

        /// <summary>
        /// Lifted nullable addition: a null settlement Value gives a null total, and with no
        /// agreements the sum adds 0.
        /// </summary>
        private decimal? TotalPreTaxValue =>
            SettlementModel.Value + SettlementModel.Agreements.Sum(a => a.AdjustmentValue);

        /// <summary>
        /// Null whenever TotalPreTaxValue is null.
        /// </summary>
        private decimal? TotalCombinedValue => _totalTaxValue + TotalPreTaxValue;

        protected override void OnParametersSet()
        {
            // Snapshots the agreements so the tax matches the newly supplied model.
            _totalTaxValue = GetSumOfTaxFromAgreements(SettlementModel.Agreements.ToArray());
        }

        decimal GetTaxValue(Agreement agreement)
        {
            // Agreements with no tax contribute nothing.
            if (agreement.SelectedTax is null) return 0m;

            decimal taxRateAsPercentage = agreement.SelectedTax.Rate;
            decimal taxMultiplier = taxRateAsPercentage / 100;
            // Example: a rate of 20, a value of 100 and an adjustment of 10 give 110 × 0.2 =
            // 22.00. A null value counts as 0, and each agreement is rounded to two places
            // (banker's rounding) before the amounts are summed.
            return Math.Round((agreement.Value.GetValueOrDefault() + agreement.AdjustmentValue) * taxMultiplier, 2);
        }

        decimal GetSumOfTaxFromAgreements(Agreement[] agreements)
        {
            // Resets the field and accumulates into it, so a repeated call never double-counts.
            _totalTaxValue = 0m;
            foreach (var agreement in agreements.Where(a => a.SelectedTax is not null))
            {
                _totalTaxValue += GetTaxValue(agreement);
            }
            return _totalTaxValue;
        }

        private void HandleAgreementDetailsUpdated(ClaimsManagement.Shared.Features.Manage.ManageSettlement.SettlementAgreementDetails.SettlementAgreementDetailsModel detailsModel)
        {
            Agreement agreement = SettlementModel.Agreements.Find(a => a.Id == detailsModel.AgreementId);
            if (agreement is null)
            {
                // An unknown agreement id leaves the model and the totals unchanged.
                return;
            }

            agreement.ErpColumnHeaderValues = detailsModel.ErpColumnValues;
            agreement.SelectedTax = detailsModel.SelectedTax;
            // Recalculated because the selected tax may have changed.
            _totalTaxValue = GetSumOfTaxFromAgreements(SettlementModel.Agreements.ToArray());
        }
    }
}
