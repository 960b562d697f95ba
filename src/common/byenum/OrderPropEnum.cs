namespace BririRia.common.byenum {

    /// <summary>
    /// 订单属性
    /// </summary>
    public class OrderPropEnum {

        /// <summary>
        /// 普通属性代码
        /// </summary>
        public const byte Normal_Code = 1;

        /// <summary>
        /// 修改属性代码
        /// </summary>
        public const byte Modified_Code = 2;

        /// <summary>
        /// 补单属性代码
        /// </summary>
        public const byte Bd_Code = 3;

        /// <summary>
        /// 编码
        /// </summary>
        private readonly byte _code;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="code">编码</param>
        private OrderPropEnum(byte code) {
            // The constructor is private, so only the three static instances exist; the public
            // byte constants allow matching by value, e.g. in a switch.
            _code = code;
        }

        /// <summary>
        /// 编码
        /// </summary>
        public byte Code { get => _code; }

        /// <summary>
        /// 普通属性
        /// </summary>
        public static readonly OrderPropEnum Normal = new OrderPropEnum(Normal_Code);

        /// <summary>
        /// 修改属性 
        /// </summary>
        public static readonly OrderPropEnum Modified = new OrderPropEnum(Modified_Code);

        /// <summary>
        /// 补单属性
        /// </summary>
        public static readonly OrderPropEnum Bd = new OrderPropEnum(Bd_Code);

    }
}
