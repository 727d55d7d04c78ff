/*
 * Agreement is a mutable model of a dated agreement with a type, an optional value, an adjustment,
 * tax, category, ERP column values and references. It can be built three ways: empty for JSON
 * deserialization, from every field, or as a partial copy of another agreement that starts over
 * with no adjustment and no ERP column values.
 */
using System.Text.Json.Serialization;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Manage.Shared
{
    public class Agreement
    {
        /// <summary>
        /// System.Text.Json uses this constructor and then fills the properties through their
        /// setters, so Name, Category and ErpColumnHeaderValues keep their initializer defaults
        /// unless the JSON supplies them.
        /// </summary>
        [JsonConstructor]
        public Agreement()
        {
        }

        public Agreement(string id, int internalId, string name, DateOnly startDate, DateOnly endDate,
            AgreementType type, decimal? value, decimal adjustmentValue, Dictionary<string, string> erpColumnHeaderValues, SelectedTax tax, string category, Dictionary<string, string> references, string externalId)
        {
            Id = id;
            InternalId = internalId;
            Name = name;
            StartDate = startDate;
            EndDate = endDate;
            Type = type;
            Value = value;
            AdjustmentValue = adjustmentValue;
            // ShowAdjustmentModal is not set here, so it keeps the bool default of false.
            ShowModal = false;
            ErpColumnHeaderValues = erpColumnHeaderValues;
            SelectedTax = tax;
            // A null category becomes an empty string, matching the property default, so Category
            // is never null after this constructor.
            Category = category ?? string.Empty;
            References = references;
            ExternalId = externalId;
        }

        /// <summary>
        /// The copy takes identity, name, dates, type, category and external id; Value, SelectedTax
        /// and References stay null, ShowModal stays false, and a null argument throws on the first
        /// read.
        /// </summary>
        public Agreement(Agreement agreement)
        {
            Id = agreement.Id;
            InternalId = agreement.InternalId;
            Name = agreement.Name;
            StartDate = agreement.StartDate;
            EndDate = agreement.EndDate;
            Type = agreement.Type;
            AdjustmentValue = decimal.Zero;
            // A new dictionary means the copy never shares the source's ERP column map.
            ErpColumnHeaderValues = new Dictionary<string, string>();
            Category = agreement.Category;
            ExternalId = agreement.ExternalId;
        }

        public string Id { get; set; }
        public int InternalId { get; set; }
        public string Name { get; set; } = string.Empty;
        public DateOnly StartDate { get; set; }
        public DateOnly EndDate { get; set; }
        public AgreementType Type { get; set; }
        public decimal? Value { get; set; }
        public decimal AdjustmentValue { get; set; }
        public bool ShowModal { get; set; }
        public bool ShowAdjustmentModal { get; set; }
        public Dictionary<string, string> ErpColumnHeaderValues { get; set; } = new Dictionary<string, string>();
        public SelectedTax SelectedTax { get; set; }
        public string Category { get; set; } = string.Empty;
        public Dictionary<string , string> References { get; set; }
        public string ExternalId { get; set; }
    }
}
