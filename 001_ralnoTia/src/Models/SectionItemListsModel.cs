/*
 * Pairs section items with section modifies in two separate lists.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Models
{
    public class SectionItemListsModel
    {
        public List<MenuSectionItems> Itemlists { get; set; }

        public List<MenuSectionModifies> Modifylists { get; set; }
    }
}
