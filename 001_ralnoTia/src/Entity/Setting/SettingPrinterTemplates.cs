using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Print layout; its rows are SettingPrinterFormats (ParentId).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_printer_templates")]
    public class SettingPrinterTemplates
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        [JsonProperty]
        [Navigate("ParentId")]
        public List<SettingPrinterFormats> Formats { get; set; }

        /// <summary>
        /// Rows sent by the client to be saved with the template.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<SettingPrinterFormats> FormatList { get; set; }
    }
}
