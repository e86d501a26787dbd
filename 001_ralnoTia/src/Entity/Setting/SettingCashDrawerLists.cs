using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Cash drawer, opened through the printer it hangs on.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_cash_drawer_lists")]
    public class SettingCashDrawerLists
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// SettingPrinterLists id
        /// </summary>
        [JsonProperty]
        [Column(Name = "printer", DbType = "int unsigned")]
        public uint Printer { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
    }
}
