/*
 * Holds process-wide system settings: the order-type list, which Rest reloads from the database,
 * plus an old-report flag that is off by default and a service setup object.
 */
using System.Collections.Generic;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.GlobalCache
{
    public static class SystemCache
    {
        private static object lockme = new object();
        public static List<SystemOrderType> _SystemOrderType = new List<SystemOrderType>();
        public static bool UseOldReport = false;
        public static ServiceSetup ServiceSetup { get; set; }

        public static void Rest()
        {
            // Ordered on Sort and then Id, and assigned through the locked property setter below.
            SystemOrderType = MySqlORM.DB.Select<SystemOrderType>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
        }

        public static List<SystemOrderType> SystemOrderType
        {
            get { return _SystemOrderType; }
            set { lock (lockme) { _SystemOrderType = value; } }
        }
    }
}
