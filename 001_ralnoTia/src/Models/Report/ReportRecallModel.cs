/*
 * Aggregate figures for a recall report: an order Count, plus decimal totals split into paid,
 * unpaid, CDP, gratuity, payment tips and three kinds of discount.
 */
namespace ralnoTia.Models.Report
{
    public class ReportRecallModel
    {
        public int Count { get; set; }
        public decimal Total { get; set; }
        public decimal Paid { get; set; }
        public decimal UnPaid { get; set; }
        public decimal CDP { get; set; }
        public decimal Gratuity { get; set; }
        public decimal PaymentTips { get; set; }
        public decimal OrderDiscount { get; set; }
        public decimal ItemDiscount { get; set; }
        public decimal PaymentDiscount { get; set; }
    }
}
