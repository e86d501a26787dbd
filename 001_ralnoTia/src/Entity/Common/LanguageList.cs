/*
 * Maps rows of language_lists, each holding a name along with its ref_id, form_slug and language
 * columns. Unlike the BaseEntity classes, it declares its own auto-increment id. Only JsonProperty
 * members serialize.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "language_lists")]
    public class LanguageList
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "form_slug", DbType = "tinyint unsigned")]
        public byte FormSlug { get; set; }

        [JsonProperty]
        [Column(Name = "language")]
        public uint Language { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "ref_id")]
        public uint RefId { get; set; }

        /// <summary>
        /// These timestamps are nullable and are left out of inserts and updates, so a new object
        /// holds null until it is read back from the database.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Copies every column member, Id included. All of them are value types or strings, so
        /// changing the copy never alters the source.
        /// </summary>
        public LanguageList Clone()
        {
            var clone = new LanguageList();
            clone.Id = this.Id;
            clone.FormSlug = this.FormSlug;
            clone.Language = this.Language;
            clone.Name = this.Name;
            clone.RefId = this.RefId;
            clone.CreatedAt = this.CreatedAt;
            clone.UpdatedAt = this.UpdatedAt;
            return clone;
        }
    }
}
