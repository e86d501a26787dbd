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

        /// <summary>
        /// 0: the order on one slip, 1: a slip per item
        /// </summary>
        [JsonProperty]
        [Column(Name = "separate", DbType = "tinyint")]
        public sbyte Separate { get; set; }

        [JsonProperty]
        [Column(Name = "copies", DbType = "int")]
        public int Copies { get; set; }

        /// <summary>
        /// Comma-separated language ids the item names print in, e.g. "1,2"
        /// </summary>
        [JsonProperty]
        [Column(Name = "language", DbType = "varchar(45)")]
        public string Language { get; set; }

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
