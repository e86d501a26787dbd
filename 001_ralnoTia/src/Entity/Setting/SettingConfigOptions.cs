/*
 * Maps setting_config_options: each row holds an option's title, name, text value, nullable status
 * and sort position.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Store option looked up by Title.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_config_options")]
    public class SettingConfigOptions
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(145)")]
        public string Title { get; set; }

        /// <summary>
        /// Option is varchar(245) while Value is a text column, so longer content can go in Value.
        /// </summary>
        [JsonProperty]
        [Column(Name = "option", DbType = "varchar(245)")]
        public string Option { get; set; }

        [JsonProperty]
        [Column(Name = "value", DbType = "text")]
        public string Value { get; set; }

        /// <summary>
        /// This is nullable and signed. ConfigStatus.Option_ON (1) marks a switched-on option, and
        /// null is also possible.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
    }
}
