using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// One row of a print layout (SettingPrinterTemplates).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_printer_formats")]
    public class SettingPrinterFormats
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "parent_id", DbType = "int unsigned")]
        public uint ParentId { get; set; }

        /// <summary>
        /// What the row prints (BaseTemplate.SetFormat): Text, Image, Space, DoubleLine, SingleLine,
        /// BarCode, QRCode, QRImage, Resend, Items, or a list of the order model such as Payments
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "varchar(45)")]
        public string Type { get; set; }

        /// <summary>
        /// Text, image path, barcode or QR content
        /// </summary>
        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        [JsonProperty]
        [Column(Name = "alignment", DbType = "int")]
        public int Alignment { get; set; }

        [JsonProperty]
        [Column(Name = "fontsize", DbType = "int")]
        public int Fontsize { get; set; }

        [JsonProperty]
        [Column(Name = "fontstyle", DbType = "int")]
        public int Fontstyle { get; set; }

        [JsonProperty]
        [Column(Name = "width", DbType = "float")]
        public float Width { get; set; }

        [JsonProperty]
        [Column(Name = "offset", DbType = "float")]
        public float Offset { get; set; }

        [JsonProperty]
        [Column(Name = "height", DbType = "float")]
        public float Height { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }
    }
}
