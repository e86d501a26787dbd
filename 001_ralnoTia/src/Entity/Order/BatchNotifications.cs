/*
 * Maps one row of batch_notifications for FreeSql, and under Newtonsoft.Json's opt-in mode every
 * column is serialized because each one carries [JsonProperty]. A row points to a batch through
 * the nullable BatchId and carries a code, message, terminal name and a read flag.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace ralnoTia.Entity.Order
{
	[JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "batch_notifications")]
	public partial class BatchNotifications
	{
		[JsonProperty]
		[Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "batch_id", DbType = "int unsigned")]
		public uint? BatchId { get; set; }

		[JsonProperty]
		[Column(Name = "code", DbType = "varchar(45)")]
		public string Code { get; set; }

		/// <summary>
		/// Nullable tinyint, so a row may hold no value here and readers must handle null as well
		/// as a number.
		/// </summary>
		[JsonProperty]
		[Column(Name = "is_read", DbType = "tinyint")]
		public sbyte? IsRead { get; set; }

		[JsonProperty]
		[Column(Name = "message", DbType = "text")]
		public string Message { get; set; }

		[JsonProperty]
		[Column(Name = "Terminal_name", DbType = "varchar(45)")]
		public string TerminalName { get; set; }

		/// <summary>
		/// CanInsert and CanUpdate are false, so FreeSql leaves both timestamps out of its INSERT
		/// and UPDATE statements and only the database sets them; values assigned in code are not
		/// written.
		/// </summary>
		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime CreatedAt { get; set; }

		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime UpdatedAt { get; set; }

	}

}
