/*
 * Gathers what a summary report is built from: order, item and payment lists, gift card history,
 * cash history, users, void count and amount, refund, the station, and two grouped views keyed by
 * menu type and by department.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;

namespace ralnoTia.Models.Report
{
    public class ReportSummaryDataModel
    {
        public List<OrderLists> OrderList { get; set; }
        public List<GiftCardHistories> GiftCardHistory { get; set; }
        public List<OrderItems> OrderItem { get; set; }
        public List<OrderPayments> OrderPayment { get; set; }
        /// <summary>
        /// StationPayment and GiftCardPayment use the same OrderPayments element type as
        /// OrderPayment, so code written for one list can read the others.
        /// </summary>
        public List<OrderPayments> StationPayment { get; set; }
        public List<OrderPayments> GiftCardPayment { get; set; }
        public List<SettingCashHistory> CashPayout { get; set; }
        public List<UserList> UserList { get; set; }
        public int VoidOrderCount { get; set; }
        public decimal VoidOrderAmount { get; set; }
        public decimal Refund { get; set; }
        public SettingStationLists Station { get; set; }
        public Dictionary<SettingMenuType, List<OrderItems>> MenuTypes { get; set; }
        /// <summary>
        /// A two-level map from one string key to another, ending in a decimal. Indexing a missing
        /// outer or inner key throws KeyNotFoundException, so use TryGetValue for keys that may be
        /// absent.
        /// </summary>
        public Dictionary<string, Dictionary<string, decimal>> Department { get; set; }
    }
}
