/*
 * Maps an agreement type to a background CSS class for its pill. numberColour picks the darker 60
 * shade over the 40 shade. Any type outside the three listed gets green, the same classes as Spa.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Client.Helpers;

public static class AgreementTypeColourHelper
{
    public static string GetAgreementTypePillColour(AgreementType type, bool numberColour)
    {
        return type switch
        {
            // Green for Spa
            AgreementType.Spa => numberColour ? "bg-green-60" : "bg-green-40",
            // Teal for ProgramLine 
            AgreementType.ProgramLine => numberColour ? "bg-teal-60" : "bg-teal-40",
            // Orange for Promotion
            AgreementType.Promotion => numberColour ? "bg-orange-60" : "bg-orange-40",
            // Default to green
            _ => numberColour ? "bg-green-60" : "bg-green-40"
        };
    }


}
