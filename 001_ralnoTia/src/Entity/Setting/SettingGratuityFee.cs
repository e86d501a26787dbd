/*
 * Maps setting_gratuity_fee to an entity holding only a database-generated Id. Newtonsoft.Json
 * reads and writes only JsonProperty members.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Gratuity rule.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_gratuity_fee")]
    public class SettingGratuityFee
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
    }
}
