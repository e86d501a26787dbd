/*
 * Maps order_item_refund, one refunded line per row: the order, the refund it belongs to, the
 * order item and item ids, name, quantity, refunded total and the operator who recorded it.
 * OrderItemRefundSummary.Items loads these rows through RefundId, so that column must hold the
 * summary's Id for a row to appear in that list.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Order
{
	[JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "order_item_refund")]
	public partial class OrderItemRefund
	{
		[JsonProperty]
		[Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "order_id", DbType = "int unsigned")]
		public uint? OrderId { get; set; }

		[JsonProperty]
		[Column(Name = "refund_id", DbType = "int unsigned")]
		public uint? RefundId { get; set; }

		[JsonProperty]
		[Column(Name = "name", DbType = "varchar(45)")]
		public string Name { get; set; }

		[JsonProperty]
		[Column(Name = "item_id", DbType = "int unsigned")]
		public uint? ItemId { get; set; }

		[JsonProperty]
		[Column(Name = "order_item_id", DbType = "int unsigned")]
		public uint? OrderItemId { get; set; }

		[JsonProperty]
		[Column(Name = "quantity", DbType = "int")]
		public int? Quantity { get; set; }

		/// <summary>
		/// No DbType is given, so the column type comes from FreeSql's default mapping for decimal.
		/// </summary>
		[JsonProperty]
		[Column(Name = "total")]
		public decimal Total { get; set; }

		[JsonProperty]
		[Column(Name = "operator_id", DbType = "int unsigned")]
		public uint OperatorId { get; set; }

		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime CreatedAt { get; set; }

		/// <summary>
		/// Only UpdatedAt is nullable here; both timestamps are left out of insert and update
		/// statements, so the database fills them.
		/// </summary>
		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime? UpdatedAt { get; set; }

	}
}
