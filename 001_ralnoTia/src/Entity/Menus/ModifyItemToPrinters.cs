/*
 * Maps modify_item_to_printers, with one row per modifier and printer pair. FreeSql ignores
 * ModifyItems.Printers, so that list is filled in code from these rows.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Link row between a modifier (ItemId = ModifyItems id) and a printer.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "modify_item_to_printers")]
    public class ModifyItemToPrinters
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        /// <summary>
        /// The printer of this link; one modifier can have several rows, one per printer.
        /// </summary>
        [JsonProperty]
        [Column(Name = "printer_id", DbType = "int unsigned")]
        public uint PrinterId { get; set; }

        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { get; set; }
    }
}
