/*
 * Pairs an id with a list of modify items.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Models
{
    public class ModifyItemsModel
    {
        public uint Id { get; set; }

        public List<ModifyItems> ModifyItemLists { get; set; }
    }
}
