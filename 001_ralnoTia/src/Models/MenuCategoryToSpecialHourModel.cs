/*
 * Groups a special hour id with a list of category-to-special-hour entries.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Models
{
    public class MenuCategoryToSpecialHourModel
    {
        public uint SpecialHourId { get; set; }
        public List<MenuCategoryToSpecialHour> SpecialHours { get; set; }
    }
}
