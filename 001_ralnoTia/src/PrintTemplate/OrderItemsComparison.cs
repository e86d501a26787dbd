/*
 * Plain data holder for the order-line fields that are serialized and hashed to decide whether two
 * lines count as identical.
 */
namespace ralnoTia.PrintTemplate
{
    public class OrderItemsComparison
    {
        public uint ItemId { get; set; }
        public string ItemName { get; set; }
        public sbyte? ItemType { get; set; }
        public uint OrderId { get; set; }
        public decimal Price { get; set; }
        public string Additionals { get; set; }
    }
}
