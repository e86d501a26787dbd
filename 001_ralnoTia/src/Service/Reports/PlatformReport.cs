using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql.Internal.Model;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Service.Reports
{
    /// <summary>
    /// Totals of the paid orders of each delivery platform.
    /// </summary>
    public static class PlatformReport
    {
        /// <summary>
        /// Paid orders (Status 1) with a platform, created inside startDate..endDate and, when
        /// byTime is set, inside startTime..endTime of each day. The result is keyed by platform
        /// name (or "Platform {id}" for a platform no longer listed); each value is a
        /// Dictionary&lt;string, decimal&gt; of the sums the platform report prints. subTotal adds
        /// the item discount back, as the summary report does.
        /// </summary>
        public static Dictionary<string, object> SummaryReport(DynamicFilterInfo dfi, DateTime startDate, DateTime endDate,
            TimeSpan startTime, TimeSpan endTime, bool byTime)
        {
            var query = MySqlORM.DB.Select<OrderLists>()
                .Where(o => o.CreatedAt.Between(startDate, endDate))
                .Where(o => o.Status == 1 && o.Platform > 0);
            if (byTime)
                query.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
            if (dfi?.Filters != null && dfi.Filters.Count > 0)
                query.WhereDynamicFilter(dfi);
            var orders = query.ToList();

            var names = MySqlORM.DB.Select<PlatformLists>().ToList()
                .GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.First().Name);
            var result = new Dictionary<string, object>();
            foreach (var group in orders.GroupBy(o => o.Platform.Value).OrderBy(g => g.Key))
            {
                string name = names.TryGetValue(group.Key, out var n) && !string.IsNullOrEmpty(n) ? n : $"Platform {group.Key}";
                if (result.ContainsKey(name)) name = $"{name} ({group.Key})";
                result[name] = new Dictionary<string, decimal>
                {
                    { "subTotal", group.Sum(o => o.Subtotal + o.ItemDiscount) },
                    { "taxTotal", group.Sum(o => o.Tax) },
                    { "gratuity", group.Sum(o => o.Gratuity) },
                    { "paymentTips", group.Sum(o => o.Tips) },
                    { "orderDiscountTotal", group.Sum(o => o.OrderDiscount) },
                    { "itemDiscountTotal", group.Sum(o => o.ItemDiscount) },
                    { "serviceFeeTotal", group.Sum(o => o.ServiceFee) },
                    { "deliveryFeeTotal", group.Sum(o => o.DeliveryFee) }
                };
            }
            return result;
        }
    }
}
