/*
 * Summary report request: date and time bounds as raw strings, operator, type, block and payment
 * filters, station, download format, client address and host, and two bool flags.
 */
namespace ralnoTia.Models.Report
{
    public class ReportSummaryModel
    {
        public string startDate;
        public string endDate;
        public string startTime;
        public string endTime;
        public string OperatorId;
        public string typeFilter;
        public string blockFilter;
        public string paymentMethod;
        public int stationId;
        public string DownloadFormat;
        public string ClientAddress;
        public string ClientHost;
        public bool Item1;
        public bool Item2;
    }
}
