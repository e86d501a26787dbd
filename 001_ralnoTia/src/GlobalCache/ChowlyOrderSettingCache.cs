/*
 * Holds settings for two order sources as static string properties with no locking, checks or
 * defaults. Each one reads null until some code assigns it, and any assignment is seen across the
 * whole process.
 */
using System.Threading;

namespace ralnoTia.GlobalCache
{
    public static class ChowlyOrderSettingCache
    {
        public static string API { get; set; }
        public static string StoreId { get; set; }
        public static string Token { get; set; }
        public static string StationId { get; set; }
        public static string OperatorId { get; set; }
        public static string Url { get; set; }
        public static string ApiKey { get; set; }
        public static string SavePayment { get; set; }
        public static string AddPickupTip { get; set; }
    }
    public static class OnlineOrderSettingCache
    {
        public static string API { get; set; }
        public static string StoreId { get; set; }
        public static string Token { get; set; }
        public static string StationId { get; set; }
        public static string OperatorId { get; set; }
        /// <summary>
        /// Stores a Thread reference only; nothing here starts, stops or checks it.
        /// </summary>
        public static Thread TimerThread { get; set; }
    }
}
