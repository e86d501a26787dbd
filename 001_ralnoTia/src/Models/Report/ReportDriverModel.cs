/*
 * Driver report filter: dates and times kept as raw strings, driver and operator ids, payment
 * method and station, plus a FreeSql DynamicFilterInfo for extra conditions.
 */
using FreeSql.Internal.Model;

namespace ralnoTia.Models.Report
{
    public class ReportDriverModel
    {
        public string StartDate;
        public string EndDate;
        public string StartTime;
        public string EndTime;
        public string DriverId;
        public string OperatorId;
        public string PaymentMethod;
        public int stationId;
        public DynamicFilterInfo Custom;

    }
}
