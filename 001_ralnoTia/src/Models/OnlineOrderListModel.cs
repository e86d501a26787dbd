/*
 * Groups an online order with its items, packer items typed as OrderItems, payments, refunds,
 * voids, gift card history, split data, station and the request parameters as a JObject.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Models
{
    public class OnlineOrderListModel
    {
        public OnlineOrders Order { get; set; }

        public sbyte PaymentType { get; set; }

        public List<OnlineOrderItems> Items { get; set; }

        public List<OrderItems> PackerItems { get; set; }

        public List<OnlineOrderPayments> Payments { get; set; }

        public List<PaymentRefundLists> PaymentRefunds { get; set; }

        public List<PaymentVoidLists> PaymentVoids { get; set; }

        public List<GiftCardHistories> GiftCardHistories { get; set; }

        public OrderSplitLists OrderSplit { get; set; }

        public List<OrderSplitItemLists> OrderSplitItems { get; set; }

        public SettingStationLists Station { get; set; }

        public JObject RequestParams { get; set; }

        /// <summary>
        /// Paid and Change start at zero and hold no amount until a caller assigns them.
        /// </summary>
        public decimal Paid { get; set; } = 0;

        public decimal Change { get; set; } = 0;
    }
}
