namespace ralnoTia.Models.Report
{
    /// <summary>
    /// Dates and times are kept as raw strings, so callers must parse them.
    /// </summary>
    public class ReportDriverModel
    {
        public string startDate;
        public string endDate;
        public string startTime;
        public string endTime;
        public string DriverId;
        public string paymentMethod;
        public int stationId;

    }
}
