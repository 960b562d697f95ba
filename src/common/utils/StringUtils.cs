namespace BririRia.common.utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Blank text becomes null, other text is trimmed.
        /// </summary>
        public static string GetNullIfNullOrWhiteSpaceAndTrim(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
