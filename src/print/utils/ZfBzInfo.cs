/*
 * Plain holder for a slip's payment and remark texts; every property starts null.
 */
namespace BririRia.print.utils
{
    public class ZfBzInfo
    {
        public string ZfTitle { get; set; }
        public string Zffs { get; set; }
        public string Je { get; set; }
        public string Yh { get; set; }
        public string Bz { get; set; }
        public string ZfBz { get; set; }
    }
}
