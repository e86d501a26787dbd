/*
 * Maps one payment provider row from system_third_party_payments. A row holds an API text, notes,
 * a parameters text blob, a status, a title and a key. It extends BaseEntity, and every listed
 * property takes part in opt-in JSON output.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_third_party_payments")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemThirdPartyPayments : BaseEntity
    {
        [ColumnAttribute(Name = "api", DbType = "varchar(245)")]
        [JsonProperty]
        public string Api { get; set; }

        [ColumnAttribute(Name = "notes", DbType = "varchar(45)")]
        [JsonProperty]
        public string Notes { get; set; }

        /// <summary>
        /// A text column, so it can hold longer content than the varchar fields.
        /// </summary>
        [ColumnAttribute(Name = "parameters", DbType = "text")]
        [JsonProperty]
        public string Parameters { get; set; }

        /// <summary>
        /// Nullable, so a row with no status loads as null rather than 0.
        /// </summary>
        [ColumnAttribute(Name = "status", DbType = "tinyint")]
        [JsonProperty]
        public SByte? Status { get; set; }

        [ColumnAttribute(Name = "title", DbType = "varchar(45)")]
        [JsonProperty]
        public string Title { get; set; }

        /// <summary>
        /// Maps to a column named key. FreeSql quotes the name when it builds SQL.
        /// </summary>
        [ColumnAttribute(Name = "key", DbType = "varchar(45)")]
        [JsonProperty]
        public string Key { get; set; }
    }
}
