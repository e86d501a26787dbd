/*
 * Names a master and slave order by id, with the master order record.
 */
namespace ralnoTia.Models
{
    public class OrderMergeModel
    {
        public uint MasterID { get; set; }

        public uint SlaveID { get; set; }

        public Entity.Order.OrderLists MasterOrder { get; set; }
    }
}
