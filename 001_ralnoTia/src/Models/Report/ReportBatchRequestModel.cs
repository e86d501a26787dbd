/*
 * Batch report request that carries only a decimal CdpRate, which defaults to 0.
 */
namespace ralnoTia.Models.Report
{
    public class ReportBatchRequestModel
    {
        public decimal CdpRate { get; set; }
    }
}
