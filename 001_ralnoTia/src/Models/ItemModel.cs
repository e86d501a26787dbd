/*
 * Gathers a menu item with its lists of category, printer, modifier and section links.
 */
using ralnoTia.Entity.Menus;

namespace ralnoTia.Models
{
    public class ItemModel
    {
        public MenuItems Item { get; set; }

        public System.Collections.Generic.List<MenuCategoriesToItems> Category { get; set; }

        public System.Collections.Generic.List<MenuItemToPrinters> Printers { get; set; }

        public System.Collections.Generic.List<MenuItemToModifies> ModifyItems { get; set; }

        public System.Collections.Generic.List<MenuItemToSections> Sections { get; set; }

        /// <summary>
        /// Variants is dynamic and starts null, so its shape is set by whoever assigns it.
        /// </summary>
        public dynamic Variants { get; set; } = null;
    }
}
