/*
 * Table placement for a synced order: floor and table ids and names, seat number, status code and
 * nullable timestamps. Seat is a plain int and defaults to 0.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderTablesModel
    {
        public string Id { get; set; }
        public string FloorId { get; set; }
        public string FloorName { get; set; }
        public int Seat { get; set; }
        public sbyte Status { get; set; }
        public string TableId { get; set; }
        public string TableName { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
