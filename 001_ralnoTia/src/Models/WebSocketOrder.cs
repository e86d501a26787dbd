/*
 * Identifies an order by id with its operator; table and payment ids are nullable and Extra is
 * dynamic.
 */
namespace ralnoTia.Models
{
    public class WebSocketOrder
    {
        public uint? TableId { get; set; }


        public ulong OrderId { get; set; }

        public uint OperatorId { get; set; }

        public uint? PaymentId { get; set; }

        public dynamic Extra { get; set; }
    }
}
