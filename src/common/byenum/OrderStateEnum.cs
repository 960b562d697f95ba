namespace BririRia.common.byenum {

    /// <summary>
    /// 订单状态
    /// </summary>
    public class OrderStateEnum {
        
        /// <summary>
        /// 普通属性代码
        /// </summary>
        public const int Normal_Code = 1;

        /// <summary>
        /// 拒绝属性代码
        /// </summary>
        public const int Rejected_Code = 0;

        /// <summary>
        /// 已结算属性代码
        /// </summary>
        public const int Calculated_Code = 2;

        /// <summary>
        /// 已修改属性代码
        /// </summary>
        public const int Modified_Code = 9;

        /// <summary>
        /// 编码
        /// </summary>
        private int _code;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="code">编码</param>
        private OrderStateEnum(int code) {
            // The constructor is private, so only these four instances exist; compare by Code when
            // reading stored values.
            _code = code;
        }

        /// <summary>
        /// 获得编码
        /// </summary>
        public int Code { get => _code; }

        /// <summary>
        /// 普通属性
        /// </summary>
        public static readonly OrderStateEnum Normal = new OrderStateEnum(Normal_Code);

        /// <summary>
        /// 拒绝属性
        /// </summary>
        public static readonly OrderStateEnum Rejected = new OrderStateEnum(Rejected_Code);

        /// <summary>
        /// 已结算属性
        /// </summary>
        public static readonly OrderStateEnum Calculated = new OrderStateEnum(Calculated_Code);

        /// <summary>
        /// 已修改属性
        /// </summary>
        public static readonly OrderStateEnum Modified = new OrderStateEnum(Modified_Code);

    }
}
