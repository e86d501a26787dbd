/*
 * Bundles an in-store order and its linked online order with items, packer and online items,
 * payments, refunds, voids, gift card history, split data and station, plus payment amounts, QR
 * code data and separate-order counters.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Models
{
    public class OrderListModel
    {
        public OrderLists Order { get; set; }

        public OnlineOrders OnlineOrder { get; set; }

        public sbyte PaymentType { get; set; }

        /// <summary>
        /// MultiPayment, IsQRCode and IsResend default to false, and Paid, Change and QRPayAmount
        /// default to zero, so an unset model carries no amounts or flags.
        /// </summary>
        public bool MultiPayment { get; set; } = false;

        public List<OrderItems> Items { get; set; }

        public List<OrderItems> PackerItems { get; set; }

        public List<OnlineOrderItems> OnlineItems { get; set; }

        public List<OrderPayments> Payments { get; set; }

        public List<PaymentRefundLists> PaymentRefunds { get; set; }

        public List<OrderItemRefundSummary> OrderRefunds { get; set; }

        public List<PaymentVoidLists> PaymentVoids { get; set; }

        public List<GiftCardHistories> GiftCardHistories { get; set; }

        public OrderSplitLists OrderSplit { get; set; }

        public List<OrderSplitItemLists> OrderSplitItems { get; set; }

        public SettingStationLists Station { get; set; }

        public JObject RequestParams { get; set; }

        public decimal Paid { get; set; } = 0;

        public decimal Change { get; set; } = 0;

        public decimal QRPayAmount { get; set; } = 0;

        public bool IsQRCode { get; set; } = false;

        /// <summary>
        /// QRCode holds a System.Drawing.Image rather than the code's text.
        /// </summary>
        public System.Drawing.Image QRCode { get; set; }

        public string VoidNote { get; set; }

        public bool IsResend { get; set; } = false;

        /// <summary>
        /// The Separete properties have no initializers, so they read false and 0 until set.
        /// </summary>
        public bool IsSepareteOrder { get; set; }

        public int SepareteOrderNumber { get; set; }

        public int SepareteOrderTotal { get; set; }

        public string RndKey { get; set; }
    }
}
