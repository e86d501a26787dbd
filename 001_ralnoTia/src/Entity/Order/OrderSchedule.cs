/*
 * Maps order_schedule, pairing a nullable scheduled time with a text Data payload, while FreeSql
 * omits both audit timestamps from inserts and updates so the database sets them.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Order
{
	[JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "order_schedule")]
	public partial class OrderSchedule
	{
		[JsonProperty]
		[Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "schedule_time", DbType = "timestamp")]
		public DateTime? ScheduleTime { get; set; }


		/// <summary>
		/// Plain text with no structure imposed here, so the code that writes it and the code that
		/// reads it must agree on its format.
		/// </summary>
		[JsonProperty]
		[Column(Name = "data", DbType = "text")]
		public string Data { get; set; }


		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? CreatedAt { get; set; }

		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? UpdatedAt { get; set; }

	}

}
