/*
 * Maps setting_tickets, which holds a ticket counter: current and initial number, a roll-over
 * value, reset and batch times and a crossing flag. The table has no audit timestamps, and every
 * property is non-nullable, so a new object carries 0 or DateTime.MinValue until set.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace ralnoTia.Entity.Setting
{
	[JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "setting_tickets")]
	public partial class SettingTickets
	{
		[JsonProperty]
		[Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "current_number", DbType = "int unsigned")]
		public uint CurrentNumber { get; set; }

		/// <summary>
		/// CurrentNumber and InitNumber are unsigned, so neither can hold a negative value in code.
		/// </summary>
		[JsonProperty]
		[Column(Name = "init_number", DbType = "int unsigned")]
		public uint InitNumber { get; set; }

		[JsonProperty]
		[Column(Name = "roll_over", DbType = "int unsigned")]
		public int RollOver { get; set; }

		[JsonProperty]
		[Column(Name = "reset_time", DbType = "timestamp")]
		public DateTime ResetTime { get; set; }

		[JsonProperty]
		[Column(Name = "batch_time", DbType = "timestamp")]
		public DateTime BatchTime { get; set; }

		[JsonProperty]
		[Column(Name = "is_crossing", DbType = "tinyint")]
		public sbyte IsCrossing { get; set; } = 0;

	}

}
