/*
 * Clock-in and clock-out report payload: the clock entries and user lists to show, bounded by
 * StartDate and EndDate.
 */
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.User;

namespace ralnoTia.Models.Report
{
    public class ReportClockInOutModel
    {
        public List<ClockInOutList> ClockInOutList { get; set; }
        public List<UserList> UserLists { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
