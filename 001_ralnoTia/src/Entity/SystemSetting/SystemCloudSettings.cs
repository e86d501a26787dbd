/*
 * Holds the cloud sync settings row and answers whether a named component takes part in sync. The
 * component names are stored as one JSON text column, and the ConnectedComponents property turns
 * that text into a list and back. IsComponentEnabled needs both the master CloudSyncEnabled flag
 * and the component's name in that list.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_cloud_settings")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemCloudSettings
    {
        [ColumnAttribute(Name = "id", IsPrimary = true, IsIdentity = true)]
        [JsonProperty]
        public int Id { get; set; }

        [ColumnAttribute(Name = "cloud_sync_enabled")]
        [JsonProperty]
        public bool CloudSyncEnabled { get; set; }

        [ColumnAttribute(Name = "merchant_id", DbType = "varchar(100)")]
        [JsonProperty]
        public string MerchantId { get; set; }

        [ColumnAttribute(Name = "store_id", DbType = "varchar(100)")]
        [JsonProperty]
        public string StoreId { get; set; }
        
        [ColumnAttribute(Name = "jwt_token", DbType = "varchar(1000)")]
        [JsonProperty]
        public string JwtToken { get; set; }

        [ColumnAttribute(Name = "access_token", DbType = "varchar(1000)")]
        [JsonProperty]
        public string AccessToken { get; set; }

        /// <summary>
        /// Raw JSON array text, for example ["menu","orders"]. It is the only stored form of the
        /// component list.
        /// </summary>
        [ColumnAttribute(Name = "connected_components", DbType = "text")]
        [JsonProperty]
        public string ConnectedComponentsJson { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }

        // 反序列化后的组件列表 (运行时使用，不映射到数据库)
        [JsonIgnore]
        public List<string> ConnectedComponents
        {
            get
            {
                // A null or empty column gives an empty list, so callers never receive null.
                if (string.IsNullOrEmpty(ConnectedComponentsJson))
                    return new List<string>();

                // Each read parses the text into a new list. Adding to the returned list therefore
                // does not change the stored JSON. To change it, assign a whole list through the
                // setter.
                try
                {
                    // Text that parses as JSON null also reads as an empty list.
                    return JsonConvert.DeserializeObject<List<string>>(ConnectedComponentsJson) ?? new List<string>();
                }
                catch
                {
                    // Text that is not a valid JSON string array also yields an empty list rather
                    // than an exception.
                    return new List<string>();
                }
            }
            set
            {
                // Overwrites the whole JSON column. Assigning null stores the text null, which the
                // getter reads back as an empty list.
                ConnectedComponentsJson = JsonConvert.SerializeObject(value);
            }
        }

        // 判断某个组件是否已连接且启用了云同步
        public bool IsComponentEnabled(string componentName)
        {
            // The master flag wins: with sync turned off, every component reports false whatever
            // the list holds.
            if (!CloudSyncEnabled)
                return false;

            // Matching is exact and case-sensitive. With the list ["menu"], "menu" gives true and
            // "Menu" gives false.
            return ConnectedComponents.Contains(componentName);
        }
    }
}
