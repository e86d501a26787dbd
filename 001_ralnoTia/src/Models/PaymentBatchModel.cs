/*
 * Groups a batch history with its payments and a decimal CdpRate.
 */
using ralnoTia.Entity.Order;

namespace ralnoTia.Models
{
    public class PaymentBatchModel
    {
        public BatchHistories Batch { get; set; }

        public System.Collections.Generic.List<OrderPayments> PaymentList { get; set; }

        public decimal CdpRate { get; set; }
    }
}
