using BririRia.common.cache;
using BririRia.sync.service;

namespace BririRia.common.interval
{
    /// <summary>
    /// Which main window is open, and the stop of the background work when the employee or the
    /// tenant logs out or the account is cleared.
    /// </summary>
    public static class ClearUtils
    {
        public static bool IsSaleWindowOn { get; set; }

        public static bool IsLoginWindowOn { get; set; }

        /// <summary>
        /// 停止所有定时任务: the sync timer, the MQTT connection, the token and the tenant cache.
        /// </summary>
        public static void StopAll()
        {
            SyncService.CloseInterval();
            ByMqttClient.Disconnect();
            ByHttpClient.RemoveToken();
            TenantInfoCache.Clear();
            ParamCacheUtils.Clear();
        }
    }
}
