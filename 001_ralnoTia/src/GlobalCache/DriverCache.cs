using System.Collections.Generic;
using ralnoTia.Entity.User;

namespace ralnoTia.GlobalCache
{
    /// <summary>
    /// Delivery drivers, filled by InitCacheList.InitOperator at startup (the twin of OperatorCache).
    /// </summary>
    public static class DriverCache
    {
        public static List<DriverList> Driver { get; set; } = new List<DriverList>();
    }
}
