/*
 * Maps setting_service_fee to an entity holding only a database-generated Id. Newtonsoft.Json
 * reads and writes only JsonProperty members.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Service fee rule.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_service_fee")]
    public class SettingServiceFee
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
    }
}
