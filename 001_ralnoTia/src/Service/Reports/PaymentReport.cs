/*
 * Builds the data behind the payment reports straight from the database and the in-memory caches.
 * Details returns one filtered list of payments. Summary runs separate queries over the same date
 * and time window for orders, order items, payments, gift card history, refunds and cash payouts.
 * It then attaches the items to their orders, filters the payments in memory and packs everything
 * into one ReportSummaryDataModel. The two methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql.Internal.Model;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;

namespace ralnoTia.Service.Reports
{
    /// <summary>
    /// Data for the printed payment reports. Every query takes rows created inside
    /// startDate..endDate and, when timeFilter is set, only inside startTime..endTime of each day
    /// (both ends inclusive). Voided payments (Status -1) are left out.
    /// </summary>
    public static class PaymentReport
    {
        /// <summary>
        /// Payments of the range, newest first, narrowed by the dynamic filter when it has filters.
        /// </summary>
        public static List<OrderPayments> Details(DynamicFilterInfo dfi, DateTime startDate, DateTime endDate,
            TimeSpan startTime, TimeSpan endTime, bool timeFilter)
        {
            // Between keeps both endpoints, so an endDate at midnight stops at the first moment of
            // that day.
            var query = MySqlORM.DB.Select<OrderPayments>()
                .Where(p => p.CreatedAt.Between(startDate, endDate))
                .Where(p => p.Status != -1);
            // The time test looks only at the time of day. With startTime later than endTime (e.g.
            // 22:00 to 02:00) no row passes both comparisons, so the result is empty. Where adds
            // to the same query object, which is why its return value is not kept.
            if (timeFilter)
                query.Where(p => p.CreatedAt.TimeOfDay >= startTime && p.CreatedAt.TimeOfDay <= endTime);
            // A filter object that holds no filters is ignored rather than applied.
            if (dfi?.Filters != null && dfi.Filters.Count > 0)
                query.WhereDynamicFilter(dfi);
            // Sorted by Id descending, not by CreatedAt.
            return query.OrderByDescending(p => p.Id).ToList();
        }

        /// <summary>
        /// Everything the summary print needs. paymentMethod, typeFilter (payment Type, e.g. 1 order
        /// payment, 2 gift card sale), operatorIds and stationId narrow the payments when given;
        /// orders are narrowed by operator and the dynamic filter; StationPayment keeps every
        /// station. Department stays empty: nothing in the schema assigns departments.
        /// </summary>
        public static ReportSummaryDataModel Summary(short[] paymentMethod, DynamicFilterInfo dfi, DateTime startDate,
            DateTime endDate, TimeSpan startTime, TimeSpan endTime, bool timeFilter, List<uint> typeFilter,
            List<uint> operatorIds = null, uint? stationId = null)
        {
            // An empty operator list counts as no operator filter, the same as null.
            bool byOperator = operatorIds != null && operatorIds.Count > 0;

            // Orders are narrowed by time, operator and dynamic filter, but not by payment method,
            // type or station. OrderList can therefore hold orders whose payments are filtered out
            // below.
            var orderQuery = MySqlORM.DB.Select<OrderLists>().Where(o => o.CreatedAt.Between(startDate, endDate));
            if (timeFilter)
                orderQuery.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
            if (byOperator)
                orderQuery.Where(o => operatorIds.Contains(o.OperatorId));
            if (dfi?.Filters != null && dfi.Filters.Count > 0)
                orderQuery.WhereDynamicFilter(dfi);
            // Each order's payments are loaded in the same call.
            var orders = orderQuery.IncludeMany(o => o.Payments).ToList();

            // Items for all orders are fetched in one query and spread over the orders through a
            // lookup, instead of one query per order. Voided items (Status -1) are dropped. An
            // order without items gets an empty list, not null.
            var orderIds = orders.Select(o => o.Id).ToList();
            var items = MySqlORM.DB.Select<OrderItems>()
                .Where(i => orderIds.Contains(i.OrderId))
                .Where(i => i.Status != -1)
                .ToList();
            var itemsByOrder = items.ToLookup(i => i.OrderId);
            foreach (var order in orders)
                order.Items = itemsByOrder[order.Id].ToList();

            // Payments are selected by their own CreatedAt, not through the orders above. A
            // payment taken inside the window for an order created outside it is still counted.
            var paymentQuery = MySqlORM.DB.Select<OrderPayments>()
                .Where(p => p.CreatedAt.Between(startDate, endDate))
                .Where(p => p.Status != -1);
            if (timeFilter)
                paymentQuery.Where(p => p.CreatedAt.TimeOfDay >= startTime && p.CreatedAt.TimeOfDay <= endTime);
            var allPayments = paymentQuery.ToList();

            // Filtering happens in memory so that allPayments stays whole for StationPayment and
            // GiftCardPayment. A null or empty method or type list matches everything. With an
            // operator filter, a payment without an OperatorId is dropped.
            var payments = allPayments.Where(p =>
                (paymentMethod == null || paymentMethod.Length == 0 || paymentMethod.Contains(p.PaymentMethod))
                && (typeFilter == null || typeFilter.Count == 0 || typeFilter.Contains(p.Type))
                && (!byOperator || (p.OperatorId.HasValue && operatorIds.Contains(p.OperatorId.Value)))).ToList();

            // Gift card history keeps only Status 1 rows. It and the refunds follow the date and
            // time window, but neither the operator nor the station filter.
            var giftCardQuery = MySqlORM.DB.Select<GiftCardHistories>()
                .Where(g => g.CreatedAt.Between(startDate, endDate))
                .Where(g => g.Status == 1);
            var refundQuery = MySqlORM.DB.Select<PaymentRefundLists>().Where(r => r.CreatedAt.Between(startDate, endDate));
            var cashQuery = MySqlORM.DB.Select<SettingCashHistory>().Where(c => c.CreatedAt.Between(startDate, endDate));
            if (timeFilter)
            {
                giftCardQuery.Where(g => g.CreatedAt.TimeOfDay >= startTime && g.CreatedAt.TimeOfDay <= endTime);
                refundQuery.Where(r => r.CreatedAt.TimeOfDay >= startTime && r.CreatedAt.TimeOfDay <= endTime);
                cashQuery.Where(c => c.CreatedAt.TimeOfDay >= startTime && c.CreatedAt.TimeOfDay <= endTime);
            }
            if (byOperator)
                cashQuery.Where(c => operatorIds.Contains(c.OperatorId));

            // Station stays null without a stationId, or when the id is not in the station cache.
            // The payment and cash payout filters are applied in either case.
            SettingStationLists station = null;
            if (stationId.HasValue)
            {
                uint id = stationId.Value;
                station = SettingListCache.SettingStationLists.FirstOrDefault(s => s.Id == id);
                payments = payments.Where(p => p.Station == (int)id).ToList();
                cashQuery.Where(c => c.StationId == id);
            }

            // Items are grouped under the menu type of their menu item.
            var menuTypeOfItem = MenuListCache.MenuItems.GroupBy(m => m.Id).ToDictionary(g => g.Key, g => g.First().MenuType);
            // Every cached menu type gets an entry, possibly with an empty list. An item whose
            // ItemId is not among the cached menu items lands in no type. Where menu item ids
            // repeat, the first one's MenuType wins.
            var menuTypes = new Dictionary<SettingMenuType, List<OrderItems>>();
            foreach (var menuType in SettingListCache.SettingMenuType)
                menuTypes[menuType] = items.Where(i => menuTypeOfItem.TryGetValue(i.ItemId, out var t) && t == menuType.Id).ToList();

            // Voided orders are taken from the already narrowed orders. For example, two voided
            // orders of 12.00 and 8.50 give a count of 2 and an amount of 20.50.
            var voided = orders.Where(o => o.Status == -1).ToList();
            // Without an operator filter, every cached operator is listed.
            var users = OperatorCache.Operator.Where(u => !byOperator || operatorIds.Contains(u.Id)).ToList();

            // The gift card, cash and refund queries run here. Refund is summed in SQL when this
            // object is built.
            return new ReportSummaryDataModel
            {
                OrderList = orders,
                OrderItem = items,
                OrderPayment = payments,
                StationPayment = allPayments,
                GiftCardPayment = allPayments.Where(p => p.Type == 2).ToList(),
                GiftCardHistory = giftCardQuery.ToList(),
                CashPayout = cashQuery.ToList(),
                UserList = users,
                VoidOrderCount = voided.Count,
                VoidOrderAmount = voided.Sum(o => o.Total),
                Refund = refundQuery.Sum(r => r.ApprovedAmount),
                Station = station,
                MenuTypes = menuTypes,
                Department = new Dictionary<string, Dictionary<string, decimal>>()
            };
        }
    }
}
