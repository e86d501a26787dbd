/*
 * Carries an untyped list with a long count and a decimal amount.
 */
namespace ralnoTia.Models
{
    public class ListPageModel
    {
        public object List { get; set; }

        public long Count { get; set; }

        public decimal Amount { get; set; }
    }
}
