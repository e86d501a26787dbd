/*
 * Maps setting_distance_fee to an entity holding only a database-generated Id. Newtonsoft.Json
 * reads and writes only JsonProperty members.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Delivery fee by distance.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_distance_fee")]
    public class SettingDistanceFee
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
    }
}
