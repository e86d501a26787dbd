/*
 * Maps order_item_refund_summary, one refund header per row with payment method, subtotal, tax,
 * cdp, total, notes and operator. The Items navigation joins the OrderItemRefund rows whose
 * RefundId equals this Id.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Order
{
	[JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "order_item_refund_summary")]
	public partial class OrderItemRefundSummary
	{
		[JsonProperty]
		[Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "order_id", DbType = "int unsigned")]
		public uint OrderId { get; set; }

		[JsonProperty]
		[Column(Name = "payment_method", DbType = "smallint")]
		public short PaymentMethod { get; set; }

		/// <summary>
		/// Subtotal, Tax, Cdp and Total are independent columns; nothing in this class keeps Total
		/// equal to a sum of the others, so writers must set each one.
		/// </summary>
		[JsonProperty]
		[Column(Name = "subtotal")]
		public decimal Subtotal { get; set; }

		[JsonProperty]
		[Column(Name = "tax")]
		public decimal Tax { get; set; }

		[JsonProperty]
		[Column(Name = "cdp")]
		public decimal Cdp { get; set; }

		[JsonProperty]
		[Column(Name = "total")]
		public decimal Total { get; set; }

		[JsonProperty]
		[Column(Name = "notes", DbType = "varchar(254)")]
		public string Notes { get; set; }

		[JsonProperty]
		[Column(Name = "operator_id", DbType = "int unsigned")]
		public uint OperatorId { get; set; }

		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime CreatedAt { get; set; }

		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
		public DateTime UpdatedAt { get; set; }



		/// <summary>
		/// One-to-many: FreeSql fills this list when a query includes the navigation, matching
		/// OrderItemRefund.RefundId to this Id, and JSON output then nests those rows under the
		/// summary.
		/// </summary>
		[JsonProperty]
		[Navigate("RefundId")]
		public List<ralnoTia.Entity.Order.OrderItemRefund> Items { get; set; }

	}
}
