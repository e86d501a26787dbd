/*
 * Maps setting_virtual_credit: a database-generated Id, a Title of up to 45 characters and a
 * nullable signed Status. Newtonsoft.Json reads and writes only the members marked JsonProperty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Virtual credit payment type (OrderPayments.ExtralType).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_virtual_credit")]
    public class SettingVirtualCredit
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }
    }
}
