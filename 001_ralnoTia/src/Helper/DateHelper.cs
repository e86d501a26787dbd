using System;
using System.Collections.Generic;

namespace ralnoTia.Helper
{
    public static class DateHelper
    {
        /// <summary>Midnight of every calendar day from start to end, both included.</summary>
        public static IEnumerable<DateTime> GetAllDays(DateTime start, DateTime end)
        {
            for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1)) yield return day;
        }
    }
}
