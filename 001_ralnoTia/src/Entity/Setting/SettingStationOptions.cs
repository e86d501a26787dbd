/*
 * Maps setting_station_options: a database-generated Id, a non-nullable StationId that ties each
 * row to a station, and a nullable Sort that can be left empty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Option row of a station (SettingStationLists.OptionList).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_station_options")]
    public class SettingStationOptions
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "station_id", DbType = "int unsigned")]
        public uint StationId { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
    }
}
