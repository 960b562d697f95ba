using System.Text;
using System.Text.RegularExpressions;

namespace BririRia.common
{
    /// <summary>
    /// 输入校验
    /// </summary>
    public static class InputCheck
    {
        /// <summary>
        /// Keeps the digits and the first point of the text, so that it always converts to a
        /// non-negative decimal: "1a2.3.4" gives "12.34", ".5" gives "0.5". Blank or wholly bad
        /// text gives "", which the callers read as 0.
        /// </summary>
        public static string MakeDoubleValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }
            var builder = new StringBuilder();
            var hasPoint = false;
            foreach (var c in value)
            {
                if (c >= '0' && c <= '9')
                {
                    builder.Append(c);
                }
                else if (c == '.' && !hasPoint)
                {
                    hasPoint = true;
                    if (builder.Length == 0)
                    {
                        builder.Append('0');
                    }
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// 汉字、字母和数字
        /// </summary>
        public static bool NameCheck(string text)
        {
            return text != null && Regex.IsMatch(text, @"^[\u4e00-\u9fa5a-zA-Z0-9]+$");
        }

        /// <summary>
        /// 11 位手机号，1 开头
        /// </summary>
        public static bool MobilePhoneCheck(string text)
        {
            return text != null && Regex.IsMatch(text, @"^1\d{10}$");
        }

        /// <summary>
        /// 固定电话，如 0571-88886666，或手机号
        /// </summary>
        public static bool TelPhoneCheck(string text)
        {
            return text != null && (Regex.IsMatch(text, @"^(0\d{2,3}-?)?\d{7,8}$") || MobilePhoneCheck(text));
        }

        /// <summary>
        /// Typed characters of a telephone number: digits and "-".
        /// </summary>
        public static bool TelPhoneNumCheck(string text)
        {
            return text != null && Regex.IsMatch(text, @"^[0-9-]+$");
        }

        public static bool NatureNumberCheck(string text)
        {
            return text != null && Regex.IsMatch(text, @"^[0-9]+$");
        }

        public static bool NatureNumberAndLetterCheck(string text)
        {
            return text != null && Regex.IsMatch(text, @"^[a-zA-Z0-9]+$");
        }

        /// <summary>
        /// 字母开头，字母和数字
        /// </summary>
        public static bool UserNameCheck(string text)
        {
            return text != null && Regex.IsMatch(text, @"^[a-zA-Z][a-zA-Z0-9]*$");
        }
    }
}
