/*
 * Maps a customer_address row for FreeSql: one stored address with name, email, street, city,
 * state, zip, Lat, Lng, an optional field and notes. Pid is a non-nullable uint, so a new object
 * carries 0 until it is set. [Serializable] allows binary serialization, while Newtonsoft.Json's
 * opt-in mode writes each member marked [JsonProperty].
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace ralnoTia.Entity.Order
{
	[JsonObject(MemberSerialization.OptIn)]
	[Serializable()]
	[Table(Name = "customer_address")]
	public  partial class CustomerAddress
	{

		[JsonProperty]
		[Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "pid", DbType = "int unsigned")]
		public uint Pid { get; set; }

		[JsonProperty]
		[Column(Name = "city", DbType = "varchar(45)")]
		public string City { get; set; }

		/// <summary>
		/// Lat and Lng are stored as varchar(45) text, not numbers, so any code doing arithmetic
		/// with them has to parse them and cope with empty or malformed values.
		/// </summary>
		[JsonProperty]
		[Column(Name = "lat", DbType = "varchar(45)")]
		public string Lat { get; set; }

		[JsonProperty]
		[Column(Name = "lng", DbType = "varchar(45)")]
		public string Lng { get; set; }

		[JsonProperty]
		[Column(Name = "name", DbType = "varchar(45)")]
		public string Name { get; set; }

		/// <summary>
		/// Email allows up to 145 characters, wider than the 45 of most other text columns here.
		/// </summary>
		[JsonProperty]
		[Column(Name = "email", DbType = "varchar(145)")]
		public string Email { get; set; }

		[JsonProperty]
		[Column(Name = "optional", DbType = "varchar(45)")]
		public string Optional { get; set; }

		[JsonProperty]
		[Column(Name = "state", DbType = "varchar(45)")]
		public string State { get; set; }

		[JsonProperty]
		[Column(Name = "street", DbType = "varchar(45)")]
		public string Street { get; set; }

		[JsonProperty]
		[Column(Name = "zip", DbType = "varchar(45)")]
		public string Zip { get; set; }

		[JsonProperty]
		[Column(Name = "notes", DbType = "varchar(245)")]
		public string Notes { get; set; }

		/// <summary>
		/// Both timestamps are excluded from inserts and updates, so the database supplies them.
		/// </summary>
		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime CreatedAt { get; set; }

		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime UpdatedAt { get; set; }

	}

}
