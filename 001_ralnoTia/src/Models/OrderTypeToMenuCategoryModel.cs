/*
 * Pairs an order type id with its category links, as public fields rather than properties.
 */
using System.Collections.Generic;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.Models
{
    public class OrderTypeToMenuCategoryModel
    {
        public uint OrderTypeId;

        public List<SystemOrderTypeToMenuCategory> Category;
    }
}
