/*
 * Wraps a list of menu categories in one object under lists.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Models
{
    public class CategoryListsModel
    {
        public List<MenuCategories> lists { get; set; }
    }
}
