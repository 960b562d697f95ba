/*
 * Defines the two sale modes as fixed instances, each pairing an integer code with a display
 * description. Callers compare by Mode or by instance.
 */
namespace BririRia.sale.model
{
    /// <summary>
    /// 销售模式
    /// </summary>
    public class SaleModeEnum
    {
        /// <summary>
        /// 称重
        /// </summary>
        public const int WeightMode = 1;

        /// <summary>
        /// 按件
        /// </summary>
        public const int PackageMode = 2;

        public static readonly SaleModeEnum Weight = new SaleModeEnum(WeightMode, "称重销售");
        public static readonly SaleModeEnum Package = new SaleModeEnum(PackageMode, "按件销售");

        /// <summary>
        /// Private, so Weight and Package are the only instances created within this class.
        /// </summary>
        private SaleModeEnum(int mode, string desc)
        {
            this.Mode = mode;
            this.Desc = desc;
        }

        public string Desc { get; private set; }

        public int Mode { get; private set; }

    }
}
