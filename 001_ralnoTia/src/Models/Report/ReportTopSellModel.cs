/*
 * One top-seller row: a name with an int quantity and a decimal amount.
 */
namespace ralnoTia.Models.Report
{
    public class ReportTopSellModel
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public decimal Amount { get; set; }
    }
}
