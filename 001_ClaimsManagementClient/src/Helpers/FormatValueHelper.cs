/*
 * Shortens decimal amounts for display. A million or more becomes millions to one decimal place,
 * so 2,500,000 gives "2.5M". A thousand or more becomes thousands, so 1,240 gives "1.2K". Anything
 * smaller, including negatives, is shown plainly. Formatting follows the current culture.
 */
namespace ClaimsManagement.Client.Helpers;

public static class FormatValueHelper
{
    public static string FormatValue(decimal? value)
    {
        const int millions = 1000000;
        const int thousands = 1000;

        if (value >= millions)
        {
            return $"{(value / millions):F1}M";
        }

        if (value >= thousands)
        {
            return $"{(value / thousands):F1}K";
        }

        // A null value fails both comparisons and formats here as an empty string.
        return $"{value:F2}";
    }

    public static string FormatValueWithNoDecimalPoints(this decimal? value)
    {
        const int millions = 1000000;
        const int thousands = 1000;
        
        if (value >= millions)
        {
            return $"{(value / millions):F1}M";
        }

        if (value >= thousands)
        {
            return $"{(value / thousands):F1}K";
        }

        // A null value returns "0" here, unlike FormatValue.
        if (value is null)
        {
            return $"{decimal.Zero}";
        }

        return $"{value:F0}";
    }
    
    public static string FormatValueWithPrecisionTwo(this decimal? value)
    {
        // N2 adds group separators, so 1234.5 gives "1,234.50" in an English culture.
        return $"{value:N2}";
    }
}
