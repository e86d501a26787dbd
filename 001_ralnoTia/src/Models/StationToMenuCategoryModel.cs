/*
 * Pairs a station id with its category links, as public fields.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Models
{
    public class StationToMenuCategoryModel
    {
        public uint StationId;

        public List<SettingStationListsToMenuCategory> Category;
    }
}
