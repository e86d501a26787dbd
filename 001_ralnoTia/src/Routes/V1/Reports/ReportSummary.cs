/*
 * Serves a GET report endpoint that turns a query string of date, time, operator and column
 * filters into one flat JSON object of decimal totals for a period's orders, payments, gift card
 * activity and refunds. GetFilteredSummary does the work: it parses the filters and loads matching
 * orders with their payments through the shared database handle. It then splits the orders by
 * status into paid and unpaid lists and adds one named entry per figure to a single dictionary,
 * which is serialized and gzipped into the response. Payment-method totals come from
 * CalcPaidOrders, which walks each order's own payments. When the cached UseOldReport switch is
 * on, CalcPaidOrdersOld and a per-order-type pass recompute and overwrite those entries, and
 * CompareReports logs the values that differ between the two runs. The CDP rate, ignored payment
 * methods and cash-on-hand flag are read from global caches on every request, and any exception
 * ends in a 400 response carrying the exception message.
 */
using FreeSql.DataAnnotations;
using FreeSql.Internal;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using SimpleHTTP;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using uServe.Utils;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using Newtonsoft.Json.Linq;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.Routes.V1.Reports
{
    /// <summary>
    /// Registers its single route when constructed; the only instance state is the route prefix,
    /// and each request reads the global caches and database handle afresh.
    /// </summary>
    public class ReportSummary : BaseRoute
    {
        readonly string route;
        public ReportSummary()
        {
            // The prefix is resolved from this instance, and the filter route below is built on
            // it.
            route = GetRoutePath(this);
            // Binds GET requests under the prefix's filter path to GetFilteredSummary; the handler
            // reads the query string from the request URL rather than from the data argument.
            Route.Add($"{route}/filter?{{query}}", GetFilteredSummary, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
        }

        /// <summary>
        /// Used for logging only: walks the keys of reports, which holds the figures that will be
        /// returned, and logs each next to the value under the same key in newCalculations,
        /// prefixing the line with *** when they differ. A key absent from newCalculations compares
        /// against 0, because TryGetValue leaves the out value at its default, and keys found only
        /// in newCalculations are never logged. Neither dictionary is modified.
        /// </summary>
        private void CompareReports(Dictionary<string, decimal> newCalculations, Dictionary<string, decimal> reports)
        {
            foreach (var key in reports.Keys)
            {
                var oldValue = reports[key];
                newCalculations.TryGetValue(key, out var newValue);
                var symbol = oldValue != newValue ? "***" : string.Empty;
                Logger.Info($"{symbol}{key} old: {oldValue}, new: {newValue}");
            }
        }

        /// <summary>
        /// Older way to fill the payment-method entries of reports: for each paid order it filters
        /// the flat paymentList by OrderId once per method, so work grows with orders times
        /// payments. The caller passes only non-deleted payments of paid orders. Each total is
        /// skipped when its method number is in ignoreList, and a null ignoreList ignores nothing.
        /// Entries are written with the indexer, so existing keys are overwritten instead of
        /// raising a duplicate-key error.
        /// </summary>
        private static void CalcPaidOrdersOld(Dictionary<string, decimal> reports, SettingConfigOptions cdpOption,
           List<OrderLists> PaidOrdersList, List<OrderPayments> paymentList, int[] ignoreList)
        {
            decimal cashTotal = 0m;
            decimal creditCardTotal = 0m;
            decimal cdp = 0m;
            decimal sdp = 0m;
            decimal cdpOnline = 0m;
            decimal giftCardTotal = 0m;
            decimal pointTotal = 0m;
            decimal couponTotal = 0m;
            decimal virtualPaymentTotal = 0m;
            decimal otherTotal = 0m;

            // Per order, the CDP, SDP and online CDP figures are all gated on method 1 being
            // allowed, while each other total is gated on its own method number; method 6 is
            // summed twice, as cdpOnline from Cdp and as virtualPaymentTotal from Paid.
            using (var __ = Profiler.Step("report.calcPaidOrdersList.Old"))
            {
                // Ignore payment methods
                foreach (var order in PaidOrdersList)
                {
                    // Cash
                    if (ignoreList == null || !ignoreList.Contains(2))
                        cashTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 2).Sum(o => o.Paid);

                    // Debit
                    if (ignoreList == null || !ignoreList.Contains(1))
                        creditCardTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 1).Sum(o => o.Paid);

                    // CDP
                    if (ignoreList == null || !ignoreList.Contains(1))
                    {
                        // With the CDP option equal to the string true, method 1 amounts become
                        // SDP and the Cdp of every other method is summed as CDP; otherwise only
                        // method 1 payments contribute their Cdp.
                        if (cdpOption.Option == "true")
                        {
                            var cdptotal = paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 1).Sum(p => p.Paid);
                            cdp += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod != 1).Sum(p => p.Cdp);
                            // Removes the rate from a gross amount to get the surcharge part: with
                            // Value 5 and 105 paid by method 1, 105 - 105 / 1.05 = 5.
                            // decimal.Parse throws on a non-numeric Value, which the handler turns
                            // into a 400 response.
                            sdp += cdptotal - (cdptotal / (1 + decimal.Parse(cdpOption.Value) / 100));
                        }
                        else
                        {
                            cdp += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 1).Sum(p => p.Cdp);
                        }
                    }

                    // CDP -> Online-order
                    if (ignoreList == null || !ignoreList.Contains(1))
                        cdpOnline += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 6).Sum(p => p.Cdp);

                    //----------------------------------------------------------------------
                    // Gift Card
                    if (ignoreList == null || !ignoreList.Contains(3))
                        giftCardTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 3).Sum(o => o.Paid);

                    // Reward Point
                    if (ignoreList == null || !ignoreList.Contains(4))
                        pointTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 4).Sum(o => o.Paid);

                    // COUPON
                    if (ignoreList == null || !ignoreList.Contains(5))
                        couponTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 5).Sum(o => o.Paid);

                    // Online Total (includes which is order from online)
                    if (ignoreList == null || !ignoreList.Contains(6))
                        virtualPaymentTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 6).Sum(o => o.Paid);

                    // Other
                    if (ignoreList == null || !ignoreList.Contains(7))
                        otherTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 7).Sum(o => o.Paid);
                }

                // Summary report
                reports["cashTotal"] = cashTotal;
                reports["creditCardTotal"] = creditCardTotal;
                reports["cdp"] = cdp;
                reports["sdp"] = sdp;
                reports["cdpOnline"] = cdpOnline;
                reports["giftCardTotal"] = giftCardTotal;
                reports["pointTotal"] = pointTotal;
                reports["couponTotal"] = couponTotal;
                reports["virtualPaymentTotal"] = virtualPaymentTotal;
                reports["otherTotal"] = otherTotal;

                // Online figures cover only orders of type 8 and read Paid and Tips from their
                // method 6 payments, separately from the all-orders virtualPaymentTotal above.
                decimal onlinePaymentTotal = 0m;
                decimal onlinePaymentTipsTotal = 0m;
                foreach (var order in PaidOrdersList.Where(o => o.OrderType == 8))
                {
                    if (ignoreList == null || !ignoreList.Contains(6))
                    {
                        onlinePaymentTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 6).Sum(o => o.Paid);
                        onlinePaymentTipsTotal += paymentList.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == 6).Sum(o => o.Tips);
                    }
                }

                reports["onlinePaymentTotal"] = onlinePaymentTotal;
                reports["onlinePaymentTipsTotal"] = onlinePaymentTipsTotal;
            }
        }

        /// <summary>
        /// Fills the same twelve entries as CalcPaidOrdersOld in one pass over each paid order's
        /// own Payments collection, so each payment is visited once. Payments with Status -1 are
        /// treated as deleted and skipped. ignoreList must not be null, since Contains is called on
        /// it directly; the handler always passes an array, empty when nothing is ignored. Results
        /// overwrite existing keys through the indexer.
        /// </summary>
        private static void CalcPaidOrders(Dictionary<string, decimal> reports, SettingConfigOptions cdpOption,
          List<OrderLists> PaidOrdersList, int[] ignoreList)
        {
            decimal cashTotal = 0m;
            decimal creditCardTotal = 0m;
            decimal cdp = 0m;
            decimal sdp = 0m;
            decimal cdpOnline = 0m;
            decimal giftCardTotal = 0m;
            decimal pointTotal = 0m;
            decimal couponTotal = 0m;
            decimal virtualPaymentTotal = 0m;
            decimal otherTotal = 0m;
            decimal onlinePaymentTotal = 0m;
            decimal onlinePaymentTipsTotal = 0m;

            using (var __ = Profiler.Step("report.calcPaidOrdersList"))
            {
                // Ignore payment methods
                foreach (var order in PaidOrdersList)
                {
                    foreach (var payment in order.Payments.Where(p => p.Status != -1))
                    {
                        // CDP
                        if (!ignoreList.Contains(1))
                        {
                            // The CDP block runs before the ignore check below, so a payment whose
                            // own method is ignored still contributes CDP and SDP as long as
                            // method 1 is not ignored. Example with the option true and rate 5: a
                            // method 1 payment of 210 adds 10 to sdp, and a method 3 payment with
                            // Cdp 2 adds 2 to cdp.
                            if (cdpOption.Option == "true")
                            {
                                if (payment.PaymentMethod == 1)
                                {
                                    var cdptotal = payment.Paid;
                                    sdp += cdptotal - (cdptotal / (1 + decimal.Parse(cdpOption.Value) / 100));
                                }
                                else
                                {
                                    cdp += payment.Cdp;
                                }
                            }
                            else
                            {
                                if (payment.PaymentMethod == 1)
                                    cdp += payment.Cdp;
                            }

                            // CDP -> Online-order 
                            if (payment.PaymentMethod == 6)
                                cdpOnline += payment.Cdp;
                        }

                        // Others
                        if (ignoreList.Contains(payment.PaymentMethod))
                            continue;

                        // Each remaining payment lands in exactly one total by its method number;
                        // methods outside 1 to 7 fall through the switch and are counted in none
                        // of these totals.
                        switch (payment.PaymentMethod)
                        {
                            case 1: // Debit
                                creditCardTotal += payment.Paid;
                                break;

                            case 2: // Cash
                                cashTotal += payment.Paid;
                                break;

                            case 3: // Gift Card
                                giftCardTotal += payment.Paid;
                                break;

                            case 4: // Reward Point
                                pointTotal += payment.Paid;
                                break;

                            case 5: // COUPON
                                couponTotal += payment.Paid;
                                break;

                            case 6: // Online Total (includes which is order from online)
                                virtualPaymentTotal += payment.Paid;
                                break;

                            case 7: // Other
                                otherTotal += payment.Paid;
                                break;
                        }
                    }

                    // Online order
                    if (!ignoreList.Contains(6) && order.OrderType == 8)
                    {
                        // Type 8 orders add their non-deleted method 6 Paid and Tips here as well,
                        // so such amounts appear both in virtualPaymentTotal and in
                        // onlinePaymentTotal.
                        onlinePaymentTotal += order.Payments.Where(p => p.Status != -1 && p.PaymentMethod == 6).Sum(o => o.Paid);
                        onlinePaymentTipsTotal += order.Payments.Where(p => p.Status != -1 && p.PaymentMethod == 6).Sum(o => o.Tips);
                    }
                }

                // Summary report
                reports["cashTotal"] = cashTotal;
                reports["creditCardTotal"] = creditCardTotal;
                reports["cdp"] = cdp;
                reports["sdp"] = sdp;
                reports["cdpOnline"] = cdpOnline;
                reports["giftCardTotal"] = giftCardTotal;
                reports["pointTotal"] = pointTotal;
                reports["couponTotal"] = couponTotal;
                reports["virtualPaymentTotal"] = virtualPaymentTotal;
                reports["otherTotal"] = otherTotal;
                reports["onlinePaymentTotal"] = onlinePaymentTotal;
                reports["onlinePaymentTipsTotal"] = onlinePaymentTipsTotal;
            }
        }

        /// <summary>
        /// Handles one report request from start to finish. Entries are added with Add, so each key
        /// must be new when added; a duplicate, such as an order type slug equal to an earlier key,
        /// throws and yields the 400 response. The profiler is started per request and printed in
        /// the finally block whether or not the report succeeds.
        /// </summary>
        private void GetFilteredSummary(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            Profiler.Start();
            using (Profiler.Step(myRequest))
            {
                try
                {
                    bool multiDrawerCashOnHand = false;

                    var reportsOfOrder = new Dictionary<string, decimal>();

                    // Cash on hand is later clamped at zero only when a setting titled
                    // isCashOnHand exists with Status 1; a missing setting leaves the flag false.
                    if (GlobalCache.SettingListCache.SettingConfigOptions.Find(s => s.Title == "isCashOnHand")?.Status == 1)
                    {
                        multiDrawerCashOnHand = true;
                    }

                    // Drops the leading question mark and lower-cases the whole query, so both
                    // keys and values reach the filters in lower case. An empty query string makes
                    // Remove throw, which ends in the 400 response.
                    var queryStr = myRequest.Url.Query.Remove(0, 1).ToLower();

                    var dict = HttpUtility.ParseQueryString(queryStr);
                    // Each distinct key becomes one trimmed entry; ParseQueryString already joins
                    // the values of a repeated key with commas, so ToDictionary sees no duplicate
                    // keys.
                    var filterDict = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    // Default date is today.
                    var startDate = DateTime.Now.Date;
                    // Without filters the window is today, from midnight to 23:59:59, by the
                    // server's local clock.
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    // Default time is all day
                    var startTime = TimeSpan.Parse("00:00:00");
                    // These defaults only matter once startTime or endTime is given; supplying
                    // just startTime keeps the end of day as the upper bound.
                    var endTime = TimeSpan.Parse("23:59:59");

                    var operatorId = new List<uint>();

                    var timeFilter = false;
                    var dynamicFilter = new JObject { { "Logic", "And" } };
                    var filters = new JArray();

                    // Recognised keys are compared case-insensitively, and every other key becomes
                    // an equality condition in the dynamic filter. Unparseable dates, times or
                    // operator ids throw and produce the 400 response.
                    foreach (var filter in filterDict)
                    {
                        if (filter.Key.ToLower() == "operatorId".ToLower())
                        {
                            // Operator ids are pipe-separated, so operatorid=3|7 selects orders
                            // taken by operators 3 and 7.
                            operatorId = filter.Value.Split('|').Select(n => uint.Parse(n)).ToList();
                        }
                        else if (filter.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(filter.Value);
                        }
                        else if (filter.Key.ToLower() == "endDate".ToLower())
                        {
                            // A date-only end value parses to midnight and is widened to 23:59:59
                            // of that day so the whole day is included; a value with a time is
                            // used as given.
                            if (DateTime.Parse(filter.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(filter.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(filter.Value);
                            }
                        }
                        else if (filter.Key.ToLower() == "startTime".ToLower())
                        {
                            // Either time key switches on a time-of-day condition applied within
                            // every day of the date range, for orders, gift card histories and
                            // refunds alike.
                            timeFilter = true;
                            startTime = TimeSpan.Parse(filter.Value);
                        }
                        else if (filter.Key.ToLower() == "endTime".ToLower())
                        {
                            timeFilter = true;
                            endTime = TimeSpan.Parse(filter.Value);
                        }
                        else
                        {
                            // For example platform=2 becomes Field platform, Operator EQ, Value 2,
                            // combined with the other extra keys under the And logic.
                            var df = new JObject { { "Field", filter.Key }, { "Operator", "EQ" }, { "Value", filter.Value } };
                            filters.Add(df);
                        }
                    }
                    dynamicFilter.Add("Filters", filters);

                    if (filters.Any()) Logger.Debug($"Creating dynamic filter {dynamicFilter}");

                    // Round-trips the JSON through its text form to obtain the library's
                    // DynamicFilterInfo; its Filters list is empty when no extra keys were given.
                    var df2 = JsonConvert.DeserializeObject<DynamicFilterInfo>(dynamicFilter.ToString());

                    int totalOrders = 0;
                    int unpaidOrders = 0;
                    decimal totalTaxes = 0m;

                    // May be null when no CDP setting exists; it is passed to the payment
                    // calculators as is.
                    var cdpOption = GlobalCache.SettingListCache.SettingConfigOptions
                        .Find(o => o.Title.ToLower() == "CDP".ToLower());

                    List<OrderLists> orders;

                    // 1. 查找订单
                    using (var _ = Profiler.Step("report.OrderList"))
                    {
                        // Each Where call adds a condition to the same select builder, so the
                        // conditions combine with AND before the query runs in ToList.
                        var foo = MySqlORM.DB.Select<OrderLists>();
                        foo.Where(d => d.CreatedAt.Between(startDate, endDate));
                        if (timeFilter)
                        {
                            foo.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
                        }

                        if (operatorId != null && operatorId.Any())
                        {
                            foo.Where(o => operatorId.Contains(o.OperatorId));
                        }

                        if (df2.Filters.Count > 0)
                        {
                            foo.WhereDynamicFilter(df2);
                        }

                        // The old-report path loads whole order and payment rows; the default path
                        // projects only the columns the report reads, so any field newly used
                        // below must also be added to these projections.
                        if (GlobalCache.SystemCache.UseOldReport)
                        {
                            // List<OrderLists>
                            orders = foo.IncludeMany(o => o.Payments)
                                .ToList();
                        }
                        else
                        {
                            orders = foo
                                .IncludeMany(a => a.Payments.Select(p => new OrderPayments()
                                {
                                    Id = p.Id,
                                    OrderId = p.OrderId,
                                    PaymentMethod = p.PaymentMethod,
                                    Paid = p.Paid,
                                    Tips = p.Tips,
                                    Gratuity = p.Gratuity,
                                    Status = p.Status,
                                    Cdp = p.Cdp,
                                    Type = p.Type,
                                    ApprovedAmount = p.ApprovedAmount,
                                    Tax = p.Tax
                                }))
                                .ToList(o => new OrderLists()
                                {
                                    Id = o.Id,
                                    Cdp = o.Cdp,
                                    Status = o.Status,
                                    OrderType = o.OrderType,
                                    OperatorId = o.OperatorId,
                                    Gratuity = o.Gratuity,
                                    Tips = o.Tips,
                                    OrderDiscount = o.OrderDiscount,
                                    ItemDiscount = o.ItemDiscount,
                                    DeliveryFee = o.DeliveryFee,
                                    ServiceFee = o.ServiceFee,
                                    Tax = o.Tax,
                                    Subtotal = o.Subtotal,
                                    Total = o.Total,
                                    Platform = o.Platform
                                });
                        }
                    }

                    // Status 0 and 3 orders count as unpaid and feed only the unpaidOrderCount and
                    // unpaid entries. Status 1 orders feed every paid figure. Orders with other
                    // statuses are loaded but reach only the gratuity and delivery fee sums of the
                    // cash on hand block.
                    var returnOrders = orders.Where(o => o.Status == 0 || o.Status == 3).ToList();
                    // 付过的清单
                    var paidOrders = orders.Where(o => o.Status == 1).ToList();

                    List<SystemOrderType> orderTypes;

                    // 类型
                    using (var _ = Profiler.Step("report.SystemOrderType"))
                    {
                        // Only active order types, those with Status 1, are read, and the list is
                        // reused below for the per-type totals.
                        orderTypes = MySqlORM.DB.Select<SystemOrderType>()
                            .Where(t => t.Status == 1)
                            .ToList();

                        decimal subTotal = 0m;
                        foreach (var orderType in orderTypes)
                        {
                            if (orderType.IsIgnore == 0)
                            {
                                // Subtotal adds ItemDiscount back per order and, like taxTotal,
                                // counts only paid orders whose OrderType matches the Scope of a
                                // non-ignored active type; orders of other types are left out of
                                // both.
                                subTotal += paidOrders.Where(o => o.OrderType == orderType.Scope)
                                    .Sum(t => (t.Subtotal + t.ItemDiscount));

                                totalTaxes += paidOrders.Where(o => o.OrderType == orderType.Scope)
                                .Sum(t => t.Tax);
                            }
                        }
                        reportsOfOrder.Add("subTotal", subTotal);
                    }

                    // Totals
                    using (var _ = Profiler.Step("report.CountTotal"))
                    {
                        totalOrders = paidOrders.Count();
                        unpaidOrders = returnOrders.Count();
                        var gratuity = paidOrders.Sum(t => t.Gratuity);
                        var tips = paidOrders.Sum(t => t.Tips);

                        // When the cached SavePayment setting is the string 0, paymentTips keeps
                        // only tips from orders with Platform above 0, while gratuity still covers
                        // all paid orders.
                        if (GlobalCache.ChowlyOrderSettingCache.SavePayment == "0")
                        {
                            tips = paidOrders.Where(t => t.Platform > 0).Sum(t => t.Tips);
                        }


                        reportsOfOrder.Add("gratuity", gratuity);
                        reportsOfOrder.Add("paymentTips", tips);

                        var orderDiscountsTotal = paidOrders.Sum(t => t.OrderDiscount);
                        var itemDiscountsTotal = paidOrders.Sum(t => t.ItemDiscount);
                        var deliveryFeesTotal = paidOrders.Sum(t => t.DeliveryFee);
                        var serviceFeesTotal = paidOrders.Sum(t => t.ServiceFee);


                        // Counts are stored as decimals alongside the amounts, since the response
                        // is a single string-to-decimal map.
                        reportsOfOrder.Add("orderCount", totalOrders);
                        reportsOfOrder.Add("unpaidOrderCount", unpaidOrders);
                        reportsOfOrder.Add("taxTotal", totalTaxes);

                        reportsOfOrder.Add("orderDiscountTotal", orderDiscountsTotal);
                        reportsOfOrder.Add("itemDiscountTotal", itemDiscountsTotal);
                        reportsOfOrder.Add("deliveryFeeTotal", deliveryFeesTotal);
                        reportsOfOrder.Add("serviceFeeTotal", serviceFeesTotal);
                    }


                    var orderTypeDict = new Dictionary<string, List<OrderLists>>();

                    // The old path prepares one list of paid orders per active type slug, with an
                    // empty list for ignored types, so each slug later receives a total that is
                    // zero for ignored ones.
                    if (GlobalCache.SystemCache.UseOldReport)
                    {
                        foreach (var orderType in orderTypes)
                        {
                            List<OrderLists> orderList = new List<OrderLists>();

                            if (orderType.IsIgnore == 0)
                            {
                                orderList = paidOrders.Where(o => o.OrderType == orderType.Scope)
                                    .Where(o => o.Status == 1).ToList();
                            }
                            orderTypeDict.Add(orderType.Slug, orderList);
                        }
                    }


                    // Flat list of the non-deleted payments of paid orders; it drives the CDP
                    // tips, the cash on hand block and the old-report recalculation.
                    var collectPayments = new List<OrderPayments>();

                    using (var ___ = Profiler.Step("report.get_payment_list"))
                    {
                        foreach (var order in paidOrders)
                        {
                            if (order.Status != 1)
                            {
                                continue;
                            }

                            // Orders without payments are skipped, so a null Payments collection
                            // never reaches the inner loop.
                            if (order.Payments == null || !order.Payments.Any())
                            {
                                continue;
                            }

                            foreach (var p in order.Payments)
                            {
                                // 排除已删除的支付
                                if (p.Status == -1)
                                    continue;

                                collectPayments.Add(p);
                            }
                        }
                    }

                    using (var ___ = Profiler.Step("report.calc_cdptips"))
                    {
                        // With no CDP setting there is no rate, and no CDP tips are added.
                        var cdpRate = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title != null && o.Title.ToLower() == "CDP".ToLower())?.Value;
                        // Every method 1 payment contributes Tips times rate / 100, and the sum is
                        // rounded once to cents with halves away from zero. With rate 3.5 and tips
                        // of 10 and 5.5: 0.35 + 0.1925 = 0.5425, stored as 0.54.
                        if (!string.IsNullOrEmpty(cdpRate))
                        {
                            var tipsCdp = collectPayments
                                .Where(p => p.PaymentMethod == 1)
                                .Sum(p => p.Tips * (decimal.Parse(cdpRate) / 100));

                            tipsCdp = Math.Round(tipsCdp, 2, MidpointRounding.AwayFromZero);

                            reportsOfOrder.Add("PaymentCreditTipsCdp", tipsCdp);
                        }
                    }

                    using (var ___ = Profiler.Step("report.calc_order_type"))
                    {
                        // Grouping by Scope keeps one type per scope, so two types sharing a scope
                        // cannot add the same key twice.
                        var orderTypeByScope = orderTypes.Where(o => o.IsIgnore == 0).GroupBy(o => o.Scope)
                            .ToDictionary(g => g.Key, g => g.First());

                        // Sum up record grouped by order_type
                        foreach (var group in paidOrders.Where(o => o.Status == 1).GroupBy(o => o.OrderType))
                        {
                            // Sums Paid over the group's non-deleted payments; a key is added only
                            // for scopes of non-ignored types, and only when a paid order of that
                            // type exists.
                            var total = group.SelectMany(o => o.Payments).Where(p => p.Status != -1).Sum(p => p.Paid);

                            if (orderTypeByScope.ContainsKey(group.Key))
                                reportsOfOrder.Add(orderTypeByScope[group.Key].Slug, total);
                        }
                    }

                    var ignoreList = new int[0];
                    // The ignorepaymentmethod setting holds comma-separated method numbers, so a
                    // value of 3,5 keeps gift card and coupon payments out of their totals. An
                    // empty entry, such as one left by a trailing comma, makes int.Parse throw.
                    var ignoreSetting = GlobalCache.SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "ignorepaymentmethod".ToLower());
                    if (ignoreSetting != null && ignoreSetting.Value != null && !string.IsNullOrEmpty(ignoreSetting.Value))
                    {
                        ignoreList = ignoreSetting.Value.Split(',').Select(int.Parse).ToArray();
                    }

                    // Fills the payment-method entries with the default calculation; on the
                    // old-report path these values are then replaced.
                    CalcPaidOrders(reportsOfOrder, cdpOption, paidOrders, ignoreList);

                    if (GlobalCache.SystemCache.UseOldReport)
                    {
                        Logger.Warn("Using old report logic.");
                        // The snapshot must be taken after CalcPaidOrders and before the old
                        // calculations overwrite reportsOfOrder, because it is the only copy of
                        // the new figures used for the comparison.
                        var reportsOfOrder2 = reportsOfOrder.ToDictionary(d => d.Key, d => d.Value);

                        using (var ____ = Profiler.Step("report.calc_order_type.old"))
                        {
                            // Calc total amount paid by order type
                            foreach (var d in orderTypeDict)
                            {
                                decimal total = 0m;
                                foreach (var order in d.Value)
                                {
                                    total += collectPayments
                                        .Where(p => p.OrderId == order.Id)
                                        .Sum(o => o.Paid);
                                }

                                // The indexer overwrites per-type entries already added above and
                                // adds slugs not yet present.
                                reportsOfOrder[d.Key] = total;
                            }
                        }

                        // CDP
                        CalcPaidOrdersOld(reportsOfOrder, cdpOption, paidOrders, collectPayments, ignoreList);


                        // The new-logic snapshot goes first and the old-logic results second; the
                        // response keeps the old-logic figures.
                        CompareReports(reportsOfOrder2, reportsOfOrder);
                    }


                    using (var ______ = Profiler.Step("report.giftcard_payment"))
                    {
                        // Type 2 payments are split by method: method 1 amounts are reported as
                        // giftCardDepositByCreditCard, and method 2 amounts enter the cash figure.
                        var gcp = collectPayments.Where(o => o.Type == 2).ToList();
                        var gcc = collectPayments.Where(o => o.PaymentMethod == 2).Sum(o => o.Paid + o.Tips);
                        var tic = collectPayments.Sum(o => o.Tips);

                        var titc = collectPayments.Where(o => o.PaymentMethod == 1).Sum(o => o.Tips);
                        var tiuc = collectPayments.Where(o => o.PaymentMethod == 6).Sum(o => o.Tips);
                        var tiGiftCard = collectPayments.Sum(o => o.Tips);
                        var titd = collectPayments.Where(o => o.PaymentMethod == 3).Sum(o => o.Tips);

                        var gpd = gcp.Where(o => o.PaymentMethod == 1).Sum(o => o.Paid);
                        var gpm = gcp.Where(o => o.PaymentMethod == 2).Sum(o => o.Paid);
                        var gpf = collectPayments.Where(o => o.PaymentMethod == 3).Sum(o => o.Paid);

                        var gratuityCashTotal = orders.Sum(o => o.Gratuity);
                        var deliveryFeeCashTotal = orders.Sum(o => o.DeliveryFee);
                        // Cash on hand starts from method 2 Paid plus Tips. It removes every tip,
                        // the gratuity and delivery fees of all loaded orders, method 1 Type 2
                        // amounts and method 3 amounts, and adds back method 2 Type 2 amounts.
                        // Example: gcc 105, tic 12, gratuity 3, delivery 4, gpm 20, gpd 10 and gpf
                        // 8 give 105 - 12 - 3 - 4 + 20 - 10 - 8 = 88.
                        var cashtotal = (gcc - tic - gratuityCashTotal - deliveryFeeCashTotal + gpm - gpd - gpf);

                        if (multiDrawerCashOnHand)
                        {
                            // Negative results become 0 only when multiDrawerCashOnHand is set;
                            // otherwise a negative figure is reported.
                            cashtotal = cashtotal < 0m ? 0m : cashtotal;
                        }

                        reportsOfOrder.Add("cashonhand", cashtotal);
                        reportsOfOrder.Add("tipsCreditCollected", titc);
                        reportsOfOrder.Add("giftCardDepositByCreditCard", gpd);
                    }

                    // gift card history
                    using (var ______ = Profiler.Step("report.giftcard_history"))
                    {
                        // Gift card history rows use the same date and optional time-of-day window
                        // as the orders, but none of the operator or dynamic filters.
                        var foo2 = MySqlORM.DB.Select<GiftCardHistories>();
                        foo2.Where(d => d.CreatedAt.Between(startDate, endDate));
                        if (timeFilter)
                        {
                            foo2.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
                        }
                        foo2.Where(o => o.Status == 1);

                        // List<GiftCardHistories>
                        var giftCardHistories = foo2.ToList();

                        var newCardCount = 0;
                        var addCardValue = 0m;
                        var chargeGiftCard = 0m;
                        var salesTotal = 0m;

                        // Type 0 rows are counted as new cards, Type 2 rows supply both the added
                        // value from Amount and salesTotal from Price, and Type 1 Amounts are
                        // summed as chargeGiftCard.
                        newCardCount = giftCardHistories
                            .Where(g => g.Type == 0)
                            .Where(g => g.Status == 1)
                            .Count();
                        addCardValue = giftCardHistories
                            .Where(g => g.Type == 2)
                            .Where(g => g.Status == 1)
                            .Sum(g => g.Amount);
                        chargeGiftCard = giftCardHistories
                            .Where(g => g.Type == 1)
                            .Where(g => g.Status == 1)
                            .Sum(g => g.Amount);
                        salesTotal = giftCardHistories
                            .Where(g => g.Type == 2)
                            .Where(g => g.Status == 1)
                            .Sum(g => g.Price);


                        reportsOfOrder.Add("newGiftCard", newCardCount);
                        reportsOfOrder.Add("addGiftCardValue", addCardValue);
                        reportsOfOrder.Add("chargeGiftCard", chargeGiftCard);
                        reportsOfOrder.Add("salesTotal", salesTotal);
                    }

                    // payment refund
                    using (var _______ = Profiler.Step("report.payment_refund"))
                    {
                        // Refunds use the same date and time window with no status condition, and
                        // the query itself sums the approved amounts; refundCount holds that
                        // amount, not a count.
                        var foo4 = MySqlORM.DB.Select<PaymentRefundLists>();
                        foo4.Where(d => d.CreatedAt.Between(startDate, endDate));
                        if (timeFilter)
                        {
                            foo4.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
                        }
                        decimal refundCount = foo4.Sum(p => p.ApprovedAmount);
                        reportsOfOrder.Add("refund", refundCount);

                        // unpaid is the sum of Total over Status 0 and 3 orders, matching
                        // unpaidOrderCount.
                        var unpaidCount = returnOrders.Sum(p => p.Total);
                        reportsOfOrder.Add("unpaid", unpaidCount);
                    }

                    using (var _____ = Profiler.Step("report.send_response"))
                    {
                        // All entries go out as one flat JSON object keyed by the names added
                        // above, so renaming a key changes what callers receive.
                        string resultJson = SerializeData(reportsOfOrder);

                        Logger.Trace($"response json({resultJson.Length}): {resultJson}");

                        myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);

                        GZipResponse(resultJson, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {

                    Logger.Exception(ex);
                    myResponse.WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.BadRequest);

                    // Any failure, from query parsing to the database, returns status 400 with the
                    // bare exception message as the body under the JSON content type, after the
                    // exception is logged.
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
                finally
                {
                    // Runs on success and failure alike, ending the profile begun by
                    // Profiler.Start.
                    Profiler.Print();
                }
            }
        }
    }
}
