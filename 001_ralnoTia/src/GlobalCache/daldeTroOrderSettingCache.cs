/*
 * Static holder for API, store, token, station and operator strings plus a timer task; all stay
 * null until assigned.
 */
using System.Threading.Tasks;

namespace ralnoTia.GlobalCache
{
    public static class daldeTroOrderSettingCache
    {
        public static string API { get; set; }
        public static string StoreId { get; set; }
        public static string Token { get; set; }
        public static string StationId { get; set; }
        public static string OperatorId { get; set; }
        public static Task TimerTask { get; set; } = null;
    }
}
