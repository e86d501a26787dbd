/*
 * Groups order void entries with an IsPrintPacker flag that defaults to false.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Order;

namespace ralnoTia.Models
{
    public class VoidItemModel
    {
        public List<OrderVoidLists> OrderVoidLists { get; set; }

        public bool IsPrintPacker { get; set; } = false;

    }
}
