/*
 * Maps setting_tips_extra_lists to an entity with a database-generated Id and a nullable Sort, so
 * a preset can have no sort position.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Extra tip preset.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_tips_extra_lists")]
    public class SettingTipsExtraLists
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
    }
}
