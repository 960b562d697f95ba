using System;

namespace BririRia.common.utils
{
    /// <summary>
    /// Rounding and formatting of amounts, counts and weights. Rounding is half away from zero,
    /// as on a receipt.
    /// </summary>
    public static class MathCalculateUtil
    {
        public static decimal Round(this decimal value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounded, without trailing zeros: 1.50 with one digit gives "1.5", 2.00 gives "2".
        /// </summary>
        public static string RoundAsString(decimal? value, int digits)
        {
            return ToString(Round(value.GetValueOrDefault(), digits), "0.##########");
        }

        /// <summary>
        /// Rounded and always showing the given number of decimals: 1.5 with 2 gives "1.50".
        /// </summary>
        public static string RoundAsStringWithDecimalExactly(this decimal value, int digits = 2)
        {
            return Round(value, digits).ToString("F" + digits);
        }

        public static string ToString(decimal value, string format)
        {
            return value.ToString(format);
        }

        /// <summary>
        /// A missing value formats as zero.
        /// </summary>
        public static string ToString(decimal? value, string format)
        {
            return ToString(value.GetValueOrDefault(), format);
        }
    }
}
