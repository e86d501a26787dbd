using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Printer set up in the store, addressed by PrinterName (print queue or serial port).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_printer_lists")]
    public class SettingPrinterLists
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        [JsonProperty]
        [Column(Name = "printer_name", DbType = "varchar(145)")]
        public string PrinterName { get; set; }

        [JsonProperty]
        [Column(Name = "model", DbType = "varchar(45)")]
        public string Model { get; set; }

        [JsonProperty]
        [Column(Name = "paper_size", DbType = "int")]
        public int PaperSize { get; set; }

        [JsonProperty]
        [Column(Name = "paper_height", DbType = "int")]
        public int PaperHeight { get; set; }

        /// <summary>
        /// 1 receipt, 2 kitchen, 3 label, 4 packer
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint unsigned")]
        public byte Type { get; set; }

        /// <summary>
        /// 4: KDS screen instead of a printer
        /// </summary>
        [JsonProperty]
        [Column(Name = "com_type", DbType = "tinyint")]
        public sbyte COMType { get; set; }

        /// <summary>
        /// Comma-separated list
        /// </summary>
        [JsonProperty]
        [Column(Name = "package", DbType = "varchar(245)")]
        public string Package { get; set; }

        /// <summary>
        /// SettingPrinterTemplates id
        /// </summary>
        [JsonProperty]
        [Column(Name = "format_id", DbType = "int unsigned")]
        public uint? FormatId { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
    }
}
