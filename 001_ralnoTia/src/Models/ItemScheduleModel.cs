/*
 * Links an order id and an item id to a scheduled time stored as an int.
 */
namespace ralnoTia.Models
{
    public class ItemScheduleModel
    {
        public int OrderID { get; set; }

        public int ItemID { get; set; }

        public int ScheduledTime { get; set; }
    }
}
