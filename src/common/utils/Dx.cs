using System;
using System.Text;

namespace BririRia.common.utils
{
    /// <summary>
    /// 金额大写
    /// </summary>
    public static class Dx
    {
        private const string Digits = "零壹贰叁肆伍陆柒捌玖";
        private static readonly string[] Units = { "", "拾", "佰", "仟" };
        private static readonly string[] Sections = { "", "万", "亿", "万亿" };

        /// <summary>
        /// An amount in Chinese capitals: "1203.45" gives "壹仟贰佰零叁元肆角伍分", "100" gives
        /// "壹佰元整". Text that is not a number gives "".
        /// </summary>
        public static string MoneyToUpper(this string money)
        {
            if (!decimal.TryParse(money, out var value))
            {
                return "";
            }
            var sign = value < 0 ? "负" : "";
            // Rounded to whole cents before splitting, so 1.005 reads as 1.01 and cents stays
            // within 0 to 99.
            value = Math.Round(Math.Abs(value), 2, MidpointRounding.AwayFromZero);
            var integer = (long)Math.Truncate(value);
            var cents = (int)((value - integer) * 100);

            var result = new StringBuilder();
            if (integer > 0)
            {
                result.Append(IntegerToUpper(integer)).Append("元");
            }
            var jiao = cents / 10;
            var fen = cents % 10;
            if (cents == 0)
            {
                result.Append(integer == 0 ? "零元整" : "整");
            }
            else
            {
                if (jiao > 0)
                {
                    result.Append(Digits[jiao]).Append("角");
                }
                else if (integer > 0)
                {
                    // 零 stands in for the missing 角 after yuan: 1.05 gives 壹元零伍分. Below one yuan
                    // it is left out, so 0.05 gives 伍分.
                    result.Append("零");
                }
                if (fen > 0)
                {
                    result.Append(Digits[fen]).Append("分");
                }
            }
            return sign + result;
        }

        private static string IntegerToUpper(long integer)
        {
            var result = "";
            var section = 0;
            var needZero = false;
            while (integer > 0)
            {
                // Groups of four digits, lowest first, each followed by its section name. 12345678
                // gives 壹仟贰佰叁拾肆万伍仟陆佰柒拾捌.
                var part = (int)(integer % 10000);
                var text = new StringBuilder();
                var zero = false;
                for (var i = 3; i >= 0; i--)
                {
                    var d = part / (int)Math.Pow(10, i) % 10;
                    if (d == 0)
                    {
                        // Set only after a digit has been written. Leading zeros write nothing;
                        // inner ones write one 零, so 1005 gives 壹仟零伍.
                        zero = text.Length > 0;
                        continue;
                    }
                    if (zero)
                    {
                        text.Append('零');
                        zero = false;
                    }
                    text.Append(Digits[d]).Append(Units[i]);
                }
                if (part > 0)
                {
                    var s = text + Sections[section];
                    // 10005 gives 壹万零伍. An all-zero group adds no section name.
                    result = s + (needZero && result.Length > 0 ? "零" : "") + result;
                }
                // A gap of zeros before the next lower section is read as one 零.
                needZero = part < 1000;
                integer /= 10000;
                section++;
            }
            return result;
        }
    }
}
