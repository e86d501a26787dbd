using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Loyalty rule (Key POINT or REDEEM) with its settings as JSON in Data; synced to the cloud.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "loyalty_rules")]
    public class LoyaltyRules : BaseEntity
    {
        [JsonProperty]
        [Column(Name = "key", DbType = "varchar(45)")]
        public string Key { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "discription", DbType = "varchar(245)")]
        public string Discription { get; set; }

        [JsonProperty]
        [Column(Name = "data", DbType = "text")]
        public string Data { get; set; }

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }
    }
}
