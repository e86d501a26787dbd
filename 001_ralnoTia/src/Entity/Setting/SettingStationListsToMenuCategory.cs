/*
 * Maps setting_station_lists_to_menu_category: a database-generated Id and a non-nullable
 * StationId, so every row names a station by number. Newtonsoft.Json reads and writes only the
 * members marked JsonProperty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Menu category row of a station (SettingStationLists.StationListsToMenuCategory).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_station_lists_to_menu_category")]
    public class SettingStationListsToMenuCategory
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "station_id", DbType = "int unsigned")]
        public uint StationId { get; set; }
    }
}
