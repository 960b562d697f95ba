using System.Collections.Generic;

namespace BririRia.result
{
    /// <summary>
    /// 服务器返回的结果
    /// </summary>
    public class Result<T>
    {
        /// <summary>
        /// 结果编码，"1" 为成功
        /// </summary>
        public string Code { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }

        /// <summary>
        /// 分页总数
        /// </summary>
        public long Total { get; set; }

        public Dictionary<string, object> Statistics { get; set; }

        public Dictionary<string, object> Others { get; set; }

        /// <summary>
        /// 查询开始和结束时间，毫秒
        /// </summary>
        public long? St { get; set; }

        public long? Et { get; set; }

        /// <summary>
        /// 服务器时间
        /// </summary>
        public string SysTime { get; set; }
    }
}
