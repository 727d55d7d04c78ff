using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Client.Extensions
{
    public static class AgreementExtensions
    {
        /// <summary>
        /// Returns an empty string for unknown types and for program lines with no external id, never
        /// null.
        /// </summary>
        public static string GetAgreementIdentifierString(this AgreementType type, string? externalId, int internalId)
        {
            string id = type switch
            {
                AgreementType.ProgramLine => externalId ?? string.Empty,
                AgreementType.Promotion => GeneratePromotionExternalId(internalId),
                AgreementType.Spa => internalId.ToString(),
                _ => string.Empty
            };

            return id;
        }

        /// <summary>
        /// Pads to at least six digits, for example 42 gives "PR000042". Values over six digits are
        /// not truncated, so 1234567 gives "PR1234567".
        /// </summary>
        private static string GeneratePromotionExternalId(int internalId)
        {
            var paddedInternalId = internalId.ToString("D6");
            return $"PR{paddedInternalId}";
        }
    }
}
