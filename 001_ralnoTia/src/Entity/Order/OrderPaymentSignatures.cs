/*
 * Maps order_payment_signatures, which stores a signature as longtext keyed to a transaction id.
 * Both timestamps use FreeSql's ServerTime with local kind, so the database server's time is
 * written rather than the value held in the object.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Common;


namespace ralnoTia.Entity.Order
{
	[JsonObject(MemberSerialization.OptIn)]
	[Serializable()]
	[Table(Name = "order_payment_signatures")]
	public partial class OrderPaymentSignatures
	{
		/// <summary>
		/// The key is varchar(45) without IsIdentity, so the database does not generate it and a
		/// value must be on the object before insert.
		/// </summary>
		[JsonProperty]
		[Snowflake]
		[Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
		public string Id { get; set; }

		[JsonProperty]
		[Column(Name = "transaction_id", DbType = "int unsigned")]
		public uint? TransactionId { get; set; }

		[JsonProperty]
		[Column(Name = "signature", DbType = "longtext")]
		public string Signature { get; set; }

		/// <summary>
		/// CanUpdate is false, so updates keep the original creation time; UpdatedAt has no such
		/// limit.
		/// </summary>
		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
		public DateTime CreatedAt { get; set; }

		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
		public DateTime? UpdatedAt { get; set; }

	}

}
