/*
 * Drives the payment routes of a running server through the shared ServerFixture and checks both
 * the HTTP answers and the rows they leave in the database, read back with MySqlORM or raw SQL.
 * Each test opens its own Shop, places fresh orders and pays them in one of several ways: a
 * terminal card sale, recorded cash, a gift card, points, a card taken outside the terminal, or a
 * QR code. Some tests then adjust tips, void, refund or close batches. Terminal calls are declined
 * unless PaxTerminalStandIn.ApproveNext is called first, so each sale, tip adjustment, void and
 * refund meant to succeed comes right after it. The last entry of PaxTerminalStandIn.Transactions
 * shows which transaction type the server sent.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using PaxTerminal;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.ThirdPartyPayments;
using Xunit;
using Yuansfer_SDK.src.client;
using static Tests.ServerFixture;
using Shop = Tests.KitchenTests.Shop;

namespace Tests
{
    /// <summary>
    /// The xUnit collection named server gives these tests the same ServerFixture and keeps them
    /// from running in parallel with other classes in that collection.
    /// </summary>
    [Collection("server")]
    public class PaymentTests
    {
        private readonly ServerFixture f;
        public PaymentTests(ServerFixture fixture) => f = fixture;

        /// <summary>
        /// Short aliases so the calls below read as Get, Post and Put.
        /// </summary>
        private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post, Put = HttpMethod.Put;

        /// <summary>
        /// ToOne reads back the single payment row, so tests check what the server stored and not
        /// only what it answered.
        /// </summary>
        private static OrderPayments Payment(uint id) => MySqlORM.DB.Select<OrderPayments>().Where(p => p.Id == id).ToOne();

        /// <summary>A card sale of the whole order on the shop's terminal, approved by the terminal stand-in.</summary>
        private static uint CardSale(Shop s, uint orderId, decimal amount)
        {
            // Arms the terminal for one approval before the sale; without this call the route
            // answers ResponseCode "0", as the first test shows.
            PaxTerminalStandIn.ApproveNext();
            var res = s.Json(Post, $"/v1/payments/terminalpayment/{s.Station}", new { OrderId = orderId, Type = 1, PaymentMethod = 1, Total = amount, Paid = amount });
            // ResponseCode is compared as a string: "1" for an approved sale and "0" for a
            // declined one.
            Assert.Equal("1", (string)res["ResponseCode"]);
            // The new payment's id is nested under ResponseModel, unlike the orderpayment route,
            // which returns Id at the top level.
            return (uint)res["ResponseModel"]["Id"];
        }

        [Fact] // J52
        public void TakeACardPaymentOnATerminal()
        {
            using var s = new Shop(f);
            var (orderId, _) = s.NewOrder(20m, "Steak");
            var sale = new { OrderId = orderId, Type = 1, PaymentMethod = 1, Total = 20m, Paid = 20m };

            // The terminal declines unless told otherwise: nothing is recorded, the order stays unpaid.
            var declined = s.Json(Post, $"/v1/payments/terminalpayment/{s.Station}", sale);
            Assert.Equal("0", (string)declined["ResponseCode"]);
            // Checked by order id rather than by payment id, because a declined sale returns no id
            // to look up.
            Assert.False(MySqlORM.DB.Select<OrderPayments>().Where(p => p.OrderId == orderId).Any());
            Assert.Equal(0, s.Order(orderId).Status);

            // After the declined try the same order is sold again, this time with an approval
            // armed.
            uint id = CardSale(s, orderId, 20m);
            var paid = Payment(id);
            // Stored Paid and ApprovedAmount are both 20 because no tip was sent, and the payment
            // carries the shop's terminal number.
            Assert.Equal((orderId, 20m, 20m, s.Terminal, (sbyte)1), (paid.OrderId, paid.Paid, paid.ApprovedAmount, paid.Terminal, paid.Status));
            Assert.Equal("VISA", paid.CardType);
            Assert.False(string.IsNullOrEmpty(paid.RefNum));
            var order = s.Order(orderId);
            Assert.Equal(((sbyte)1, (sbyte)1), (order.Status, order.PaymentStatus));
            // The server sent a SALE transaction for this payment.
            Assert.Equal("SALE", PaxTerminalStandIn.Transactions.Last().TransType);
        }

        [Fact] // J53
        public void CheckATerminal()
        {
            using var s = new Shop(f);
            var info = s.Json(Get, "/v1/payments/terminalpayment");
            // The route reports the terminal connection the fixture configured, written as
            // protocol, address and port.
            Assert.Equal("TCP 127.0.0.9:10009", (string)info["Terminal"]);
            Assert.False(string.IsNullOrEmpty((string)info["SerialNumber"]));
        }

        [Fact] // J54
        public void RecordAPaymentWithoutATerminal()
        {
            using var s = new Shop(f);
            var (orderId, _) = s.NewOrder(15m, "Soup", "Salad");
            // PaymentMethod 2 is the method the report tests count as cash; Paid and Tips are set
            // per step below, so the same object is reused.
            var cash = new JObject { ["OrderId"] = orderId, ["Type"] = 1, ["PaymentMethod"] = 2, ["Total"] = 15m, ["Status"] = 1 };

            // A till whose copy of the order is stale (Locked code changed) is refused.
            cash["Paid"] = 10m;
            // The extra header sends Locked as "stale"; the server compares it with the order's
            // current value and refuses the payment before saving anything.
            var stale = s.Send(Post, "/v1/payments/orderpayment", cash, ("Locked", "stale"));
            Assert.Equal("Order changed", stale.Content.ReadAsStringAsync().Result);
            Assert.False(MySqlORM.DB.Select<OrderPayments>().Where(p => p.OrderId == orderId).Any());

            // The first payment covers 10 of the 15 due.
            uint first = (uint)s.Json(Post, "/v1/payments/orderpayment", cash)["Id"];
            // A part-paid order shows Status 3 and PaymentStatus 0.
            Assert.Equal(((sbyte)3, (sbyte)0), (s.Order(orderId).Status, s.Order(orderId).PaymentStatus));

            // The 7 sent as Paid includes the 2 tip, which leaves 5 and exactly covers the
            // remaining 15 - 10.
            cash["Paid"] = 7m;
            cash["Tips"] = 2m;
            uint second = (uint)s.Json(Post, "/v1/payments/orderpayment", cash)["Id"];
            var payment = Payment(second);
            // The stored Paid is the amount minus the tip (7 - 2 = 5), ApprovedAmount keeps the 7
            // sent, and Terminal is -1 for a payment made without a terminal.
            Assert.Equal((5m, 2m, 7m, -1), (payment.Paid, payment.Tips, payment.ApprovedAmount, payment.Terminal));
            var order = s.Order(orderId);
            Assert.Equal(((sbyte)1, (sbyte)1, 2m), (order.Status, order.PaymentStatus, order.Tips));
            // Reading the first payment back by id shows the second payment did not change it.
            Assert.Equal(10m, (decimal)s.Json(Get, $"/v1/payments/orderpayment/{first}")["Paid"]);

            // A gift card: an unknown card, or one short of the amount, is refused with nothing of the
            // payment saved; a card that covers it pays and is lowered by the amount.
            var (giftOrder, _) = s.NewOrder(20m, "Cake");
            // PaymentMethod 3 with a CardNum takes the payment from a gift card; the card number
            // is swapped on each try in the loop below.
            var gift = new JObject { ["OrderId"] = giftOrder, ["Type"] = 1, ["PaymentMethod"] = 3, ["CardNum"] = "NO-SUCH-CARD", ["Total"] = 20m, ["Paid"] = 20m, ["Tips"] = 2m, ["Status"] = 1 };
            // A fresh card number per run keeps this card's balance apart from earlier runs.
            string card = UniqueDigits("GP");
            // Loads the new card with 15, which is less than the 20 asked below.
            s.Json(Post, "/v1/common/giftcard", new { Card = card, Amount = 15m });
            // Each pair is a card number and the exact text of the 400 answer expected for it.
            foreach (var (number, refused) in new[] { ("NO-SUCH-CARD", "Gift Card Error!"), (card, "Gift Card Amount Error!") })
            {
                gift["CardNum"] = number;
                var answer = s.Send(Post, "/v1/payments/orderpayment", gift);
                Assert.Equal((HttpStatusCode.BadRequest, refused), (answer.StatusCode, answer.Content.ReadAsStringAsync().Result));
            }
            // Both refusals saved no payment, and, checked next, no tip reached the order.
            Assert.False(MySqlORM.DB.Select<OrderPayments>().Where(p => p.OrderId == giftOrder).Any());
            Assert.Equal(0m, s.Order(giftOrder).Tips);
            // A second load of 35 adds to the 15, since after the 20 is taken the card holds 30
            // (15 + 35 - 20).
            s.Json(Post, "/v1/common/giftcard", new { Card = card, Amount = 35m });
            var giftPaid = Payment((uint)s.Json(Post, "/v1/payments/orderpayment", gift)["Id"]);
            // Paid 20 with a 2 tip is stored as Paid 18, Tips 2 and ApprovedAmount 20.
            Assert.Equal((18m, 2m, 20m), (giftPaid.Paid, giftPaid.Tips, giftPaid.ApprovedAmount));
            Assert.Equal(30m, MySqlORM.DB.Select<GiftCards>().Where(g => g.Card == card).First().Amount);
            var used = MySqlORM.DB.Select<GiftCardHistories>().Where(h => h.Card == card && h.OrderId == giftOrder).ToOne();
            // The card's history row points back at the payment, and the payment's RefNum is that
            // history row's id as text.
            Assert.Equal(((uint?)giftPaid.Id, used.Id.ToString()), (used.PaymentId, giftPaid.RefNum));

            // The payment that completes a split marks the split paid.
            var (splitOrder, _) = s.NewOrder(10m, "Pie");
            // The split row is written straight into the table, and its new id is passed as
            // SplitId.
            long split = Exec("INSERT INTO order_split_lists (order_id, amount) VALUES (@p0, 10)", splitOrder);
            s.Json(Post, "/v1/payments/orderpayment", new { OrderId = splitOrder, SplitId = split, Type = 1, PaymentMethod = 2, Total = 10m, Paid = 10m, Status = 1 });
            // The split's status is 1 once a payment equal to its 10 is recorded against it.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT status FROM order_split_lists WHERE id=@p0", split)));
        }

        [Fact] // J54: a card paid outside the terminal, and a payment by points
        public void RecordACardPaidOutsideTheTerminal()
        {
            using var s = new Shop(f);
            var (orderId, _) = s.NewOrder(20m, "Fish");
            // PaymentMethod 1 on the standalone route saves a card payment without calling the
            // terminal; the 23 sent includes the 3 tip.
            var res = s.Json(Post, $"/v1/payments/standalonepayment/{s.Station}", new { OrderId = orderId, Type = 1, PaymentMethod = 1, Total = 20m, Paid = 23m, Tips = 3.00m });
            var payment = Payment((uint)res["ResponseModel"]["Id"]);
            // Stored as Paid 20, Tips 3 and ApprovedAmount 23, with Status 1 so the payment counts
            // as paid.
            Assert.Equal((20m, 3m, 23m, (sbyte)1), (payment.Paid, payment.Tips, payment.ApprovedAmount, payment.Status));
            Assert.Equal(3m, s.Order(orderId).Tips);
            // Saved paid, it is taken into the batch of the payments made without a terminal.
            uint batchId = (uint)s.Json(Put, "/v1/payments/batchterminal/0")["BatchId"];
            Assert.Equal(batchId, Payment(payment.Id).BatchId);

            // Tips the order already took online are set again, not added twice.
            var (tipped, _) = s.NewOrder(20m, "Soup");
            // The order is given a tip of 3 first, as if it had already been tipped online.
            Exec("UPDATE order_lists SET tips = 3 WHERE id = @p0", tipped);
            s.Json(Post, $"/v1/payments/standalonepayment/{s.Station}", new { OrderId = tipped, Type = 1, PaymentMethod = 1, Total = 20m, Paid = 23m, Tips = 3.00m, IsOnlineTips = 1 });
            // With IsOnlineTips set, the order's tip stays 3 instead of growing to 6.
            Assert.Equal(3m, s.Order(tipped).Tips);

            // Paid by points: the points log is written and the member's points go down.
            uint member = (uint)Exec("INSERT INTO loyalty_customers (name, phone, points, status) VALUES ('Pat Points', @p0, 500, 1)", UniqueDigits("56"));
            var (pointsOrder, _) = s.NewOrder(5m, "Tea");
            s.Json(Post, $"/v1/payments/standalonepayment/{s.Station}", new { OrderId = pointsOrder, Type = 1, PaymentMethod = 4, LoyaltyID = member, Points = 100m, Total = 5m, Paid = 5m });
            var log = MySqlORM.DB.Select<LoyaltyPointsLogs>().Where(l => l.CustomerId == member).ToOne();
            // The log records the order, the 100 points spent and Type 2.
            Assert.Equal(((uint?)pointsOrder, 100m, (sbyte)2), (log.OrderId, log.Point, log.Type));
            Assert.Equal(400m, MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == member).ToOne().Points);
        }

        [Fact] // J55
        public void AdjustATipAfterTheSale()
        {
            using var s = new Shop(f);
            var (orderId, _) = s.NewOrder(20m, "Pasta");
            uint id = CardSale(s, orderId, 20m);

            // A declined adjustment changes nothing.
            Assert.Equal(HttpStatusCode.BadRequest, s.Send(new HttpMethod("PATCH"), $"/v1/payments/adjusttips/{s.Terminal}", new { Id = id, Tips = 3m }).StatusCode);
            Assert.Equal(0m, Payment(id).Tips);

            // Armed now, so the same adjustment is approved.
            PaxTerminalStandIn.ApproveNext();
            s.Json(new HttpMethod("PATCH"), $"/v1/payments/adjusttips/{s.Terminal}", new { Id = id, Tips = 3m });
            Assert.Equal("TIPADJUST", PaxTerminalStandIn.Transactions.Last().TransType);
            var payment = Payment(id);
            // The tip is added to the approved amount (20 + 3 = 23) and copied to the order.
            Assert.Equal((3m, 23m), (payment.Tips, payment.ApprovedAmount));
            Assert.Equal(3m, s.Order(orderId).Tips);
        }

        [Fact] // J56
        public void VoidAPayment()
        {
            using var s = new Shop(f);
            var (orderId, _) = s.NewOrder(20m, "Burger");
            uint id = CardSale(s, orderId, 20m);

            // The void runs on the terminal too, so it needs an approval armed like the sale.
            PaxTerminalStandIn.ApproveNext();
            var voided = s.Json(Put, "/v1/payments/voidpayment", new { Id = id, Terminal = s.Terminal, Notes = "wrong card" });
            Assert.Equal("RETURN", PaxTerminalStandIn.Transactions.Last().TransType);
            // The voided payment stays in the table with Status -1 instead of being deleted.
            Assert.Equal((sbyte)-1, Payment(id).Status);
            var row = MySqlORM.DB.Select<PaymentVoidLists>().Where(v => v.PaymentId == id).ToOne();
            Assert.Equal((20m, "wrong card", (sbyte)1), (row.ApprovedAmount, row.Notes, row.Status));
            Assert.Equal(row.Id, (uint)voided["Id"]);
            // With its only payment voided, the order is back to Status 0 and PaymentStatus 0, the
            // values of a fresh order.
            Assert.Equal(((sbyte)0, (sbyte)0), (s.Order(orderId).Status, s.Order(orderId).PaymentStatus));

            // A points payment that this route does not void keeps the member's points spent.
            uint member = (uint)Exec("INSERT INTO loyalty_customers (name, phone, points, status) VALUES ('Val Void', @p0, 500, 1)", UniqueDigits("57"));
            var (pointsOrder, _) = s.NewOrder(5m, "Tea");
            s.Json(Post, "/v1/payments/orderpayment", new { OrderId = pointsOrder, Type = 1, PaymentMethod = 4, LoyaltyID = member, Points = 100m, Total = 5m, Paid = 5m, Status = 1 });
            Assert.Equal(400m, MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == member).ToOne().Points);
            // The orderpayment route returned no id here, so the payment id is looked up by order.
            uint points = System.Convert.ToUInt32(Scalar("SELECT id FROM order_payments WHERE order_id = @p0", pointsOrder));
            // Sent as GET with a body, unlike the PUT used for the card void above.
            s.Json(Get, "/v1/payments/voidpayment", new { Id = points, Terminal = s.Terminal });
            Assert.Equal(400m, MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == member).ToOne().Points);
        }

        [Fact] // J57
        public void RefundItems()
        {
            using var s = new Shop(f);
            var (orderId, items) = s.NewOrder(10m, "Cake", "Coffee");
            // The card sale's id is not kept, because the refund below refers to the refund record
            // instead.
            CardSale(s, orderId, 10m);

            // The refund record for the Coffee line is created first, and its Id is what the
            // payment route below is given.
            var summary = s.Json(Post, "/v1/orders/orderrefund", new
            {
                OrderId = orderId, PaymentMethod = 1, Subtotal = 5m, Total = 5m, Notes = "cold coffee", OperatorId = 1,
                Items = new[] { new { OrderId = orderId, Name = "Coffee", OrderItemId = items[1], Quantity = 1, Total = 5m, OperatorId = 1 } },
            });
            uint refundId = (uint)summary["Id"];

            PaxTerminalStandIn.ApproveNext();
            s.Json(Post, "/v1/payments/itemrefundpayment", new { Id = refundId, OrderId = orderId, PaymentMethod = 1, Total = 5m, Notes = "cold coffee" });
            var card = PaxTerminalStandIn.Transactions.Last();
            // The terminal receives a RETURN for 5, written "500" with no decimal point.
            Assert.Equal(("RETURN", "500"), (card.TransType, card.ApprovedAmount));
            var refund = MySqlORM.DB.Select<PaymentRefundLists>().Where(r => r.OrderId == orderId).ToOne();
            // The refund row's PaymentId is the refund record's id, not the card sale's, and its
            // RefNum is the one the terminal returned.
            Assert.Equal((refundId, (short)1, 5m, card.RefNum), (refund.PaymentId, refund.PaymentMethod, refund.ApprovedAmount, refund.RefNum));

            // Listing the order's refunds shows the single refund with its single Coffee item.
            var listed = (JArray)s.Json(Get, $"/v1/payments/itemrefundpayment/{orderId}");
            Assert.Equal("Coffee", (string)listed.Single()["Items"].Single()["Name"]);
        }

        [Fact] // J58
        public void CloseACardBatchOnATerminal()
        {
            using var s = new Shop(f);
            var (orderId, _) = s.NewOrder(20m, "Ramen");
            // Two approved sales, 12 and 8, are made on the same order, so the batch should count
            // 2 transactions totalling 20.
            uint first = CardSale(s, orderId, 12m), second = CardSale(s, orderId, 8m);

            var res = s.Json(Put, $"/v1/payments/batchterminal/{s.Terminal}");
            Assert.Equal("1", (string)res["ResponseCode"]);
            uint batchId = (uint)res["BatchId"];
            var batch = MySqlORM.DB.Select<BatchHistories>().Where(b => b.Id == batchId).ToOne();
            // The batch row records the terminal, the transaction count and the total of the
            // payments it took in.
            Assert.Equal((s.Terminal, 2, 20m), (batch.TerminalId, batch.Transaction, batch.Total));
            // Closing the batch stamps its id on both payments, which is how the next close finds
            // nothing left open.
            Assert.Equal((batchId, batchId), (Payment(first).BatchId, Payment(second).BatchId));

            // A second close finds nothing open and writes no batch.
            Assert.Equal(0u, (uint)s.Json(Put, $"/v1/payments/batchterminal/{s.Terminal}")["BatchId"]);
        }

        [Fact] // J60, B14
        public void PrintABillWithAPayByQrCode()
        {
            using var s = new Shop(f);
            // Registers the Yuansfer provider with test parameters; the same key is sent later in
            // the paymentKey header to choose it.
            var provider = s.Json(Post, "/v1/systemsetting/thirdpartypayments", new
            {
                Title = "Yuansfer", Key = "YuansferPay", Status = 1,
                Parameters = new JObject { ["merchantNo"] = "m1", ["storeNo"] = "s1", ["token"] = "t1", ["testMode"] = true }.ToString(),
            });
            // The finally block removes the provider even if an assertion fails, so other tests do
            // not find it registered.
            try
            {
                var (orderId, _) = s.NewOrder(18m, "Hot Pot");
                // PaymentMethod 7 records the payment that the QR code will collect.
                uint paymentId = (uint)s.Json(Post, "/v1/payments/orderpayment", new { OrderId = orderId, Type = 1, PaymentMethod = 7, Total = 18m, Paid = 18m, Status = 1 })["Id"];

                // Print = true also sends the bill with its QR code to the receipt printer.
                var qr = s.Json(Post, "/v1/print/printqrcodereceipt", new { OrderId = orderId, PaymentId = paymentId, QRPayAmount = 18m, Print = true }, ("paymentKey", "YuansferPay"));
                // The third-party record starts with Status 0, before anyone has paid.
                Assert.Equal((paymentId, (sbyte)0), ((uint)qr["PaymentId"], (sbyte)qr["Status"]));
                string reference = (string)qr["ReferenceId"];
                // The reference comes from the Yuansfer client used in tests, which starts its
                // references with STUB.
                Assert.StartsWith("STUB", reference);
                // \x1dv0 is the ESC/POS raster image command (GS v 0), so finding it shows that an
                // image was printed with the bill.
                Assert.Contains("\x1dv0", s.WaitPrint(s.Receipt, "Hot Pot")); // with the QR image
                // Local helper that reloads the third-party record each time, because the poller
                // updates it in the background.
                OrderThirdpartyPayments Row() => MySqlORM.DB.Select<OrderThirdpartyPayments>().Where(p => p.PaymentId == paymentId).ToOne();
                Assert.Equal(0, Row().Status);

                // The poller (B14) leaves an unpaid record pending and marks it paid once the payer has paid.
                Assert.False(new ThirdPartyPay("YuansferPay").TransactionQuery(reference));
                // Marks the reference paid in the client, then restarts the poller with
                // InitThirdPartyPayment.
                YuanpayV3Client.SetPaid(reference);
                f.Setup.InitThirdPartyPayment();
                // Polls until the record turns to Status 1, with a limit of 10000.
                Assert.True(Until(() => Row().Status == 1, 10000), "timed out");
            }
            finally
            {
                s.Send(HttpMethod.Delete, $"/v1/systemsetting/thirdpartypayments/{provider["Id"]}");
            }
        }

        [Fact] // J59
        public void PayWithLiven()
        {
            // The provider's apiUrl is built from the host part of cloud_base_url with /liven/v3/
            // added; the fixture's Outside records the requests sent there.
            string key = "LivenPay", api = new System.Uri(System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"]).GetLeftPart(System.UriPartial.Authority) + "/liven/v3/";
            // An old row with the same key is removed first, so the insert below does not leave
            // two providers under one key.
            MySqlORM.DB.Delete<ralnoTia.Entity.SystemSetting.SystemThirdPartyPayments>().Where(p => p.Key == key).ExecuteAffrows();
            MySqlORM.DB.Insert(new ralnoTia.Entity.SystemSetting.SystemThirdPartyPayments { Key = key, Title = "Liven", Status = 1,
                Parameters = new JObject { ["branchId"] = "b1", ["passcode"] = "p1", ["testMode"] = "", ["apiUrl"] = api }.ToString() }).ExecuteAffrows();
            // Sends every call with the paymentKey header that selects the Liven provider just
            // inserted.
            HttpResponseMessage Call(HttpMethod m, object body = null) => f.Send(m, "/v1/thirdpartypayments/livenpay", body, headers: ("paymentKey", key));
            // The stand-in for the paid service answers unpaid; the route hands its answer on.
            var coupon = Call(Get);
            Assert.Equal(HttpStatusCode.OK, coupon.StatusCode);
            Assert.Contains("UNPAID", coupon.Content.ReadAsStringAsync().Result);
            // The GET is passed on as a request ending in /coupon/pay; its headers carry the
            // branch id and passcode from the provider's parameters.
            var got = f.Outside.Requests.Last(r => r.Path.EndsWith("/coupon/pay"));
            Assert.Equal(("POS", "b1", "p1"), (got.Headers["Sec-Origin"], got.Headers["Sec-Branch"], got.Headers["Sec-Passcode"]));
            Assert.Equal(HttpStatusCode.OK, Call(Post, new { nonce = "n-59", billAmount = 12.5m }).StatusCode);
            // The POSTed nonce and bill amount are forwarded and kept under liven/payments by the
            // outside service.
            Assert.Contains(f.Outside.Kept("liven/payments"), k => (string)k["nonce"] == "n-59" && ((string)k["body"]).Contains("12.5"));
        }
    }
}
