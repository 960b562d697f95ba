namespace BririRia.common.byenum {

    /// <summary>
    /// 设备枚举类
    /// </summary>
    public class DeviceEnum {

        /// <summary>
        /// 安卓
        /// </summary>
        private const string CAndroid = "A";

        /// <summary>
        /// WM
        /// </summary>
        private const string CWM = "WM";
        
        /// <summary>
        /// 代码
        /// </summary>
        private string _code;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="code">代码</param>
        private DeviceEnum(string code) {
            // The constructor is private, so ANDROID and WM are the only instances.
            _code = code;
        }

        /// <summary>
        /// 得到枚举代码
        /// </summary>
        /// <returns>代码</returns>
        public string getCode() {
            return _code;
        }

        /// <summary>
        /// 安卓
        /// </summary>
        public static readonly DeviceEnum ANDROID = new DeviceEnum(CAndroid);

        /// <summary>
        /// WM
        /// </summary>
        public static readonly DeviceEnum WM = new DeviceEnum(CWM);

    }
}
