// Stand-in for Enable.Extensions' PadWithZeros, reached through both Enable.Extensions and Enable.Extensions.StringExtensions.
using System.Globalization;

namespace Enable.Extensions
{
    public static class PaddingExtensions
    {
        /// <summary>Pads a number to length digits with leading zeros ("42" becomes "00000042"); format is the numeric format letter.</summary>
        public static string PadWithZeros(this string value, int length = 8, string format = "D") =>
            long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                ? number.ToString(format + length, CultureInfo.InvariantCulture)
                : value.PadLeft(length, '0');
    }
}

namespace Enable.Extensions.StringExtensions
{
    public static class PaddingExtensions
    {
        /// <summary>Pads a number to length digits with leading zeros ("42" becomes "00000042"); format is the numeric format letter.</summary>
        public static string PadWithZeros(this string value, int length = 8, string format = "D") =>
            Enable.Extensions.PaddingExtensions.PadWithZeros(value, length, format);
    }
}
