/*
 * Registers two HTTP routes for order payments: a GET that returns one active payment by id, and a
 * POST that records a new payment and applies its side effects. The POST handler checks headers,
 * loyalty balances and the body, then copies the body into a fresh payment row. Inside one
 * database transaction callback it then adjusts order and split tips, inserts the payment, closes
 * a fully paid split, debits a local or cloud gift card, queues the payment for cloud sync, and
 * earns or redeems loyalty points. Cloud settings are read once in the constructor and captured by
 * both handlers. Cloud calls block on their tasks, and most cloud failures are only logged. Gift
 * card lookups and cloud-only gift card transactions are the exceptions: their failures fail the
 * payment.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Payment.Models;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// Route handler whose work all happens in its constructor, so the two routes exist only once
    /// an instance has been created.
    /// </summary>
    public class OrderPayment : BasePayment
    {
        /// <summary>
        /// Base path from GetRoutePath; the GET handler appends /{id} to it and the POST handler
        /// uses it unchanged.
        /// </summary>
        private string route;
        private readonly GiftCardHistorySyncService _historySyncService;
        /// <summary>
        /// Queues each inserted payment for cloud sync when cloud sync is enabled; it is built on
        /// the same _syncRepository as the gift card history service.
        /// </summary>
        private readonly OrderPaymentSyncService _paymentSyncService;
        /// <summary>
        /// Sends loyalty earn and redeem transactions straight to the cloud, with one blocking call
        /// per loyalty log written by the POST handler.
        /// </summary>
        private readonly LoyaltyTransactionCloudClient _loyaltyTransactionCloudClient;
        /// <summary>
        /// Makes the idempotency keys for the gift card and loyalty cloud calls, and is handed to
        /// both sync services built below.
        /// </summary>
        private readonly SyncRepository _syncRepository;

        /// <summary>
        /// Sets up the sync helpers, makes sure loyalty_points_logs has a cloud_id column, then
        /// registers GET {route}/{id} and POST {route}. The handlers capture the settings and
        /// clients created above them, so those must exist before the Route.Add calls.
        /// </summary>
        public OrderPayment()
        {
            route = GetRoutePath(this);
            // Read once per instance and captured by both handler lambdas, so a settings change is
            // not seen by the routes until a new instance is built. Every cloud step below first
            // checks this value for null, so an empty settings result means no cloud work in those
            // steps.
            SystemCloudSettings cloudSettings = DB.Select<SystemCloudSettings>().First();

            _syncRepository = new SyncRepository();
            // Kept as a local, not a field; the POST handler's gift card branch captures it to
            // send transactions to the cloud.
            var historyCloudClient = new GiftCardTransactionCloudClient();
            _historySyncService = new GiftCardHistorySyncService(_syncRepository, historyCloudClient);
            var paymentCloudClient = new OrderPaymentCloudClient();
            _paymentSyncService = new OrderPaymentSyncService(_syncRepository, paymentCloudClient);
            // Initialize cloud client for loyalty transactions
            _loyaltyTransactionCloudClient = new LoyaltyTransactionCloudClient();
            
            // Ensure cloud_id column exists in loyalty_points_logs table
            try
            {
                // The POST handler records successful loyalty cloud syncs with raw UPDATEs on
                // cloud_id, so the column is ensured here before any route can run.
                string sql = "ALTER TABLE loyalty_points_logs ADD COLUMN IF NOT EXISTS cloud_id VARCHAR(100) NULL AFTER updated_at";
                DB.Ado.ExecuteNonQuery(sql);
                Logger.Info("Ensured cloud_id column exists in loyalty_points_logs table");
            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed, so construction continues and both routes
                // still get registered; a missing column would then only show up when a loyalty
                // sync result is written.
                Logger.Exception(ex);
                Logger.Error($"Failed to ensure cloud_id column exists: {ex.Message}");
            }

            // GET handler: returns the payment with the given id only while its Status is 1. Any
            // exception, such as a non-numeric id failing ulong.Parse, becomes a 400 whose body is
            // the exception message.
            Route.Add($"{route}/{{id}}", (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    OrderPayments payment = DB.Select<OrderPayments>()
                            .Where(ul => ul.Id == ulong.Parse(data["id"]))
                            .Where(p => p.Status == 1)
                            .ToOne();

                    string myResult = SerializeData(payment);

                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(myResult, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // POST handler. A WarningException is answered with 200 and its message; any other
            // exception, whether from validation, parsing, a balance check or the database, is
            // answered with 400 and its message.
            Route.Add(route, (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    // The stream is read with the request's own content encoding, and all later
                    // work for the request runs inside these two using blocks.
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            var requestBody = reader.ReadToEnd();
                            // The body supplies the amounts, payment method, order, split, card
                            // and loyalty fields. A body that deserializes to null makes the
                            // LoyaltyID read below throw, which gives a 400.
                            OrderPayments payment = JsonConvert.DeserializeObject<OrderPayments>(requestBody);

                            // The Authorization header goes to JWT_Token.GetToken, whose result is
                            // later parsed as the uint operator id stored on the payment; a value
                            // that does not parse fails the request with 400.
                            var tokenString = myRequest.Headers.Get("Authorization");
                            var token = JWT_Token.GetToken(tokenString);
                            // A missing OperatorID header counts as operator 0, while a present
                            // but non-numeric value throws and gives 400. This id is only passed
                            // on to NotifyClient at the end.
                            var opID = myRequest.Headers.Get("OperatorID") == null ? (uint)0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                            // Nullable; every loyalty branch below acts only when it is set and
                            // greater than zero.
                            var loyaltyID = payment.LoyaltyID;

                            // When a Locked header is sent, the order must still carry exactly
                            // that Locked value. A mismatch, or an order id that matches no row,
                            // raises a WarningException, so the caller gets 200 with the text
                            // "Order changed" and nothing is written.
                            var locked = myRequest.Headers.Get("Locked");
                            if (locked != null)
                            {
                                var order = DB.Select<OrderLists>()
                                    .Where(o => o.Id == payment.OrderId)
                                    .Where(o => o.Locked == locked.ToString())
                                    .ToOne();

                                if (order == null) throw new WarningException("Order changed");
                            }

                            TerminalConfigModel myConfig = new TerminalConfigModel();
                            // StationID is required and must parse as an int. Without it the
                            // request ends with 'No Station Selected!' and a 400, before any
                            // write.
                            var stationID = myRequest.Headers.Get("StationID");
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }

                            // The row to insert is built field by field instead of inserting the
                            // body. Id, RefNum, ServerId, OperatorId and Terminal are therefore
                            // never taken from the client.
                            OrderPayments orderPayment = new OrderPayments();
                            orderPayment.OrderId = payment.OrderId;
                            orderPayment.SplitId = payment.SplitId;
                            orderPayment.Type = payment.Type;
                            orderPayment.Station = int.Parse(myRequest.Headers.Get("StationID"));
                            orderPayment.PaymentMethod = payment.PaymentMethod;
                            orderPayment.Tax = payment.Tax;
                            orderPayment.Tips = payment.Tips;
                            orderPayment.Cdp = payment.Cdp;
                            orderPayment.Gratuity = payment.Gratuity;
                            orderPayment.DeliveryFee = payment.DeliveryFee;
                            orderPayment.ServiceFee = payment.ServiceFee;
                            orderPayment.Discount = payment.Discount;
                            orderPayment.DiscountTag = payment.DiscountTag;
                            orderPayment.Total = payment.Total;
                            // The operator comes from the token, not from the OperatorID header or
                            // the body.
                            orderPayment.OperatorId = uint.Parse(token);
                            // Paid leaves out tips while ApprovedAmount keeps the full amount: a
                            // body with Paid 50 and Tips 5 stores Paid 45 and ApprovedAmount 50.
                            // The split totals, gift card debit and loyalty amounts below all use
                            // ApprovedAmount.
                            orderPayment.Paid = payment.Paid - payment.Tips;
                            orderPayment.Change = payment.Change;
                            orderPayment.Station = int.Parse(stationID);
                            orderPayment.Terminal = -1;
                            orderPayment.ApprovedAmount = payment.Paid;
                            orderPayment.CardNum = payment.CardNum;
                            orderPayment.ExtralType = payment.ExtralType;
                            orderPayment.Status = payment.Status;

                            // OrderId 0 means a payment without an order: no server is set and no
                            // clients are notified at the end. A nonzero id matching no order
                            // makes ToOne yield null, and reading OperatorId then throws, giving
                            // 400.
                            if (payment.OrderId != 0)
                            {
                                OrderLists order = DB.Select<OrderLists>(payment.OrderId).ToOne();
                                orderPayment.ServerId = order.OperatorId;
                            }

                            // Loyalty redemption (method 4) is checked before any write. Points
                            // must not be negative and, except for the walk-in id 9999999, the
                            // local customer must exist and hold at least the requested points.
                            // Example: a balance of 120 with a request of 150 fails with 'Loyalty
                            // Points Error!'.
                            if (payment.PaymentMethod == 4 && loyaltyID != null && loyaltyID > 0)
                            {
                                if (payment.Points < 0) throw new InvalidOperationException("Loyalty Points Error!");
                                if (loyaltyID != 9999999)
                                {
                                    var loyaltyCustomer = DB.Select<LoyaltyCustomers>().Where(c => c.Id == loyaltyID).ToOne();
                                    if (loyaltyCustomer == null || !(loyaltyCustomer.Points >= payment.Points))
                                    {
                                        throw new InvalidOperationException("Loyalty Points Error!");
                                    }
                                }
                            }

                            // Placeholder replaced by the inserted row inside the transaction.
                            // That row is what gets queued for sync, linked as TransId on loyalty
                            // logs and serialized into the response.
                            OrderPayments myEntity = new OrderPayments();
                            // The order tips update, payment insert, split update, gift card and
                            // loyalty writes all run inside this one transaction callback, in the
                            // order written.
                            DB.Transaction(() =>
                            {
                                // For online tips the order's Tips is set to this payment's tips,
                                // replacing the stored value; otherwise positive tips are added to
                                // it. Example: stored tips 3 and payment tips 2 give 2 for online
                                // tips and 5 otherwise. Zero or negative tips leave the order
                                // alone.
                                if (payment.Tips > 0 && payment.IsOnlineTips == 1)
                                {
                                    DB.Update<OrderLists>(payment.OrderId)
                                        .Set(p => p.Tips == orderPayment.Tips)
                                        .ExecuteAffrows();
                                }
                                else if (payment.Tips > 0)
                                {
                                    DB.Update<OrderLists>(payment.OrderId)
                                        .Set(p => p.Tips + orderPayment.Tips)
                                        .ExecuteAffrows();
                                }

                                // The insert comes before the split and gift card steps because
                                // the split sum below counts this row. The gift card history and
                                // the RefNum update also refer to orderPayment.Id.
                                myEntity = DB.GetGuidRepository<OrderPayments>().Insert(orderPayment);

                                // Split handling: the split is marked paid (Status 1) once its
                                // active payments reach its amount, and this payment's tips are
                                // added to the split's Tips on every call, whether or not the
                                // split closes.
                                if (payment.SplitId != 0)
                                {
                                    decimal splitAmount = DB.Select<OrderSplitLists>(payment.SplitId).ToOne(a => a.Amount);
                                    // The sum runs after the insert, so it includes this payment
                                    // when its Status is 1. Example: a split of 40 with earlier
                                    // payments of 25 and this payment of 15 sums to 40 and closes
                                    // it; a payment of 10 sums to 35 and leaves it open.
                                    decimal splitedAmount = DB.Select<OrderPayments>().Where(o => o.OrderId == payment.OrderId).Where(o => o.SplitId == payment.SplitId).Where(o => o.Status == 1).Sum(o => o.ApprovedAmount);
                                    if (splitedAmount >= splitAmount)
                                    {
                                        DB.Update<OrderSplitLists>()
                                            .Set(o => o.Status == 1)
                                            .Where(o => o.Id == orderPayment.SplitId).ExecuteAffrows();
                                    }

                                    DB.Update<OrderSplitLists>()
                                        .Where(s => s.Id == orderPayment.SplitId)
                                        .Set(o => o.Tips + orderPayment.Tips)
                                        .ExecuteAffrows();
                                }

                                // Gift card debit (method 3): the card is looked up locally first,
                                // and only if it is missing and the giftcard component is enabled,
                                // in the cloud. In both cases the new balance is the card balance
                                // minus ApprovedAmount and must not go below zero.
                                if (payment.PaymentMethod == 3)
                                {
                                    //gift card
                                    GiftCardHistories cardHistory = new GiftCardHistories();
                                    var card = new GiftCards();
                                    decimal amount = 0;
                                    
                                    // Check have record on local no need to check cloud
                                    var cardEntity = DB.GetRepository<GiftCards>()
                                        .Where(c => c.Card == payment.CardNum)
                                        .First();
                                    // Set only when the card exists in the cloud but not locally.
                                    // It decides the history CardId, the idempotency key, whether
                                    // local rows are written and how the cloud transaction is
                                    // built.
                                    bool isCloudOnly = false;
                                    string cloudGiftCardId = null;
                                    
                                    // Check cloud if not found locally
                                    if (cardEntity == null && cloudSettings != null && cloudSettings.CloudSyncEnabled && 
                                        cloudSettings.IsComponentEnabled("giftcard") && 
                                        !string.IsNullOrEmpty(cloudSettings.AccessToken) && 
                                        !string.IsNullOrEmpty(cloudSettings.MerchantId))
                                    {
                                        // Reached only for a card missing locally while cloud
                                        // sync, the giftcard component, an access token and a
                                        // merchant id are all present.
                                        try
                                        {
                                            Logger.Info($"Gift card {payment.CardNum} not found in local database, trying cloud...");
                                            // The base URL is read from the cloud_base_url app
                                            // setting on each lookup.
                                            string cloudBaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                                            
                                            var httpClient = new CloudHttpClient(cloudSettings, cloudBaseUrl);
                                            // Sent as JSON in the filter query parameter: a single
                                            // condition requiring CardNumber to equal the card
                                            // number from the body.
                                            var arg = new
                                            {
                                                Logic = "And",
                                                Conditions = new[]
                                                {
                                                    new { Field = "CardNumber", Operator = "EQ", Value = payment.CardNum }
                                                }
                                            };
                                            var queryParams = new System.Collections.Generic.Dictionary<string, string>
                                            {
                                                ["filter"] = JsonConvert.SerializeObject(arg)
                                            };
                                            
                                            // Blocking call for page 1 with limit 1, so only the
                                            // first match is ever used.
                                            var cloudResponse = httpClient.GetCloudListAsync<Sync.Models.CloudGiftCardModel>(
                                                "giftcards", 
                                                page: 1,
                                                limit: 1,
                                                queryParams: queryParams).GetAwaiter().GetResult();
                                            
                                            if (cloudResponse?.Data?.List != null && cloudResponse.Data.List.Count > 0)
                                            {
                                                var cloudGiftCard = cloudResponse.Data.List[0];
                                                Logger.Info($"Found gift card in cloud with ID: {cloudGiftCard.Id}");
                                                
                                                // Store the cloud ID to use in sync operations
                                                isCloudOnly = true;
                                                cloudGiftCardId = cloudGiftCard.Id;
                                                
                                                // The debit is checked against the cloud balance.
                                                // Example: a balance of 30 with 20 approved leaves
                                                // 10; 35 approved gives -5 and throws 'Gift Card
                                                // Amount Error!', which the catch below rethrows
                                                // because its message contains 'Gift Card'.
                                                amount = cloudGiftCard.Balance - orderPayment.ApprovedAmount;
                                                if (amount < 0) throw new InvalidOperationException("Gift Card Amount Error!");
                                                
                                                // Create a local representation of the card for history records
                                                card = new GiftCards
                                                {
                                                    Card = cloudGiftCard.CardNumber,
                                                    Amount = amount,
                                                    Name = cloudGiftCard.Name,
                                                    Phone = cloudGiftCard.PhoneNumber,
                                                    Pin = cloudGiftCard.Pin,
                                                    Status = (sbyte?)cloudGiftCard.Status,
                                                    Type = (sbyte?)cloudGiftCard.Type,
                                                    CloudId = cloudGiftCard.Id
                                                };
                                            }
                                            else
                                            {
                                                // An empty or missing list in the cloud response
                                                // ends here; this message also passes the rethrow
                                                // test below.
                                                throw new InvalidOperationException("Gift Card Error! Card not found in local or cloud database.");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Exception(ex);
                                            // Messages containing 'Gift Card' are the errors
                                            // raised inside this try and pass through unchanged.
                                            // Any other failure, such as a network or parse error,
                                            // is replaced by a generic gift card error, so the
                                            // caller sees a 400 either way.
                                            if (ex.Message.Contains("Gift Card"))
                                            {
                                                // This is our intentional exception, re-throw it
                                                throw;
                                            }
                                            else
                                            {
                                                // This is an unexpected error in cloud call
                                                Logger.Error($"Error checking cloud for gift card {payment.CardNum}: {ex.Message}");
                                                throw new InvalidOperationException("Gift Card Error! Not found in local database and failed to check cloud.");
                                            }
                                        }
                                    }
                                    else if (cardEntity == null)
                                    {
                                        // A card missing locally while a cloud lookup is not
                                        // possible fails at once.
                                        throw new InvalidOperationException("Gift Card Error!");
                                    }
                                    else
                                    {
                                        // Found locally, use local data
                                        amount = cardEntity.Amount - orderPayment.ApprovedAmount;
                                        // Same rule as for a cloud card: a balance of 30 with 20
                                        // approved leaves 10, while 35 approved fails.
                                        if (amount < 0) throw new InvalidOperationException("Gift Card Amount Error!");
                                        
                                        // card refers to the same object as cardEntity, so setting
                                        // Amount here changes the loaded entity that
                                        // InsertOrUpdate writes back below.
                                        card = cardEntity;
                                        card.Amount = amount;
                                        // Preserve existing CloudId if available
                                        card.CloudId = cardEntity.CloudId;
                                    }

                                    // The history row records the debit amount and the balance
                                    // left after it; PaymentId is read from orderPayment after its
                                    // insert above.
                                    cardHistory.Type = 1;
                                    cardHistory.Card = payment.CardNum;
                                    cardHistory.Balance = amount;
                                    cardHistory.Amount = orderPayment.ApprovedAmount;
                                    cardHistory.OrderId = orderPayment.OrderId;
                                    cardHistory.PaymentId = orderPayment.Id;
                                    cardHistory.Status = 1;
                                    
                                    // Only set CardId if it's a local card
                                    if (!isCloudOnly)
                                    {
                                        // A local card links its history row to its local id;
                                        // cloud-only cards have no local id, so CardId is 0 for
                                        // them.
                                        cardHistory.CardId = card.Id;
                                    }
                                    else
                                    {
                                        // For cloud-only cards, don't set the local CardId
                                        cardHistory.CardId = 0;
                                    }

                                    // Create idempotency key for card
                                    string cardIdempotencyKey;
                                    // A cloud-only transaction gets a key built from a fresh GUID
                                    // as a Create, so each request makes a new key. A local card's
                                    // key is built from its card id as an Update. The key goes to
                                    // the cloud sync call below.
                                    if (isCloudOnly)
                                    {
                                        cardIdempotencyKey = _syncRepository.GenerateIdempotencyKey(
                                            "GiftCardTransaction", 
                                            Guid.NewGuid().ToString(), 
                                            SyncOperation.Create);
                                    }
                                    else
                                    {
                                        cardIdempotencyKey = _syncRepository.GenerateIdempotencyKey(
                                            "GiftCardTransaction", 
                                            cardEntity.Id.ToString(), 
                                            SyncOperation.Update);
                                    }
                                   
                                    // Save changes locally
                                    if (!isCloudOnly)
                                    {
                                        // Update local card
                                        var repo = DB.GetGuidRepository<GiftCards>();
                                        // Writes the lowered balance back to the local card row.
                                        repo.InsertOrUpdate(card);
                                        
                                        // Save history locally
                                        var historyResult = DB.GetRepository<GiftCardHistories>().Insert(cardHistory);
                                        // RefNum links the payment to its local gift card history
                                        // row; cloud-only payments get a random GUID instead,
                                        // since no local history row is written for them.
                                        orderPayment.RefNum = historyResult.Id.ToString();
                                    }
                                    else
                                    {
                                        // For cloud-only cards, no local card or history record is written
                                        orderPayment.RefNum = Guid.NewGuid().ToString();
                                    }
                                    // orderPayment was inserted before RefNum was known, so the
                                    // stored row is updated separately here.
                                    DB.Update<OrderPayments>(orderPayment.Id).Set(p => p.RefNum, orderPayment.RefNum).ExecuteAffrows();
                                    
                                    // Perform cloud transaction if enabled
                                    if (cloudSettings != null && cloudSettings.CloudSyncEnabled && 
                                        cloudSettings.IsComponentEnabled("giftcard") && 
                                        !string.IsNullOrEmpty(cloudSettings.AccessToken) && 
                                        !string.IsNullOrEmpty(cloudSettings.MerchantId))
                                    {
                                        // The debit is sent to the cloud at once when the giftcard
                                        // component is enabled. A failure for a local card is only
                                        // logged, and the local debit stays; for a cloud-only card
                                        // it is rethrown and fails the request.
                                        try
                                        {
                                            // For local cards the cloud transaction reuses the
                                            // history id and sends the card's CloudId when it has
                                            // one, else its local id. Cloud-only cards send the
                                            // cloud card id and a new GUID. Amount goes as an
                                            // absolute value.
                                            var transactionCloudModel = new Sync.Models.GiftCardTransactionCloudModel
                                            {
                                                Id = isCloudOnly ? Guid.NewGuid().ToString() : cardHistory.Id.ToString(),
                                                GiftCardId = isCloudOnly ? cloudGiftCardId : (cardHistory.CardId != null ? card.CloudId ?? card.Id.ToString() : card.Id.ToString()), // Use cloud ID for cloud-only cards
                                                TransactionDate = DateTime.Now,
                                                Amount = Math.Abs(orderPayment.ApprovedAmount),
                                                PurchasePrice = 0,
                                                Type = 1, // Payment/redemption
                                                OrderId = orderPayment.OrderId.ToString(),
                                                PaymentId = orderPayment.Id.ToString(),
                                                Description = $"Payment for order #{orderPayment.OrderId}",
                                                MerchantId = cloudSettings.MerchantId,
                                                StoreId = cloudSettings.StoreId,
                                                CloudId = isCloudOnly ? null : cardHistory.CloudId
                                            };
                                            
                                            var transactionSyncResult = historyCloudClient.SyncAsync(
                                                isCloudOnly ? Guid.NewGuid().ToString() : cardHistory.Id.ToString(), // Generate a new ID for cloud-only transactions
                                                transactionCloudModel, 
                                                SyncOperation.Create,
                                                cardIdempotencyKey).GetAwaiter().GetResult();
                                            
                                            // Update local record with cloud ID (if successful and not cloud-only)
                                            string transactionCloudId = transactionSyncResult.cloudId;
                                            // Only a success with a non-empty cloud id updates
                                            // anything. A failed result without an exception
                                            // changes no row and is not logged.
                                            if (transactionSyncResult.success && !string.IsNullOrEmpty(transactionCloudId))
                                            {
                                                if (!isCloudOnly)
                                                {
                                                    // Stores the cloud transaction id on the local
                                                    // history row and marks it Completed.
                                                    DB.Update<GiftCardHistories>()
                                                    .Where(h => h.Id == cardHistory.Id)
                                                    .Set(h => h.CloudId == transactionCloudId)
                                                    .Set(h => h.SyncStatus == SyncStatus.Completed)
                                                    .ExecuteAffrows();

                                                    Logger.Info($"Successfully synced gift card transaction {cardHistory.Id} to cloud with ID {transactionCloudId}");
                                                }
                                                else
                                                {
                                                    // For cloud-only cards, we just store the cloud ID for reference
                                                    // But we don't need to update any local records
                                                    Logger.Info($"Successfully created cloud-only gift card transaction with cloud ID {transactionCloudId}");
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Exception(ex);
                                            Logger.Error($"Cloud sync failed for gift card transaction: {ex.Message}");
                                            // A cloud-only card has no local balance to lower, so the payment fails with it.
                                            if (isCloudOnly) throw;
                                        }
                                    }
                                }
                                
                                // Queue for sync if cloud sync is enabled
                                if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                                {
                                    // Any payment that reaches this point is queued when cloud
                                    // sync is on, whatever its method; unlike the gift card and
                                    // loyalty steps, no component flag, token or merchant id is
                                    // checked. The call blocks until queuing finishes.
                                    _paymentSyncService.QueueForSync(myEntity, SyncOperation.Create).GetAwaiter().GetResult();
                                }

                                // The loyalty amount is ApprovedAmount, which includes tips.
                                decimal price = orderPayment.ApprovedAmount;
                                // 9999999 is the loyalty id the code treats as a walk-in customer:
                                // it skips the local balance check above and has its cloud ids
                                // resolved over HTTP here.
                                bool isWalkInLoyalty = loyaltyID == 9999999;
                                // These two feed the CustomerId and AccountId fallbacks of the
                                // loyalty cloud models below; when both stay null, the local
                                // customer id is sent.
                                string cloudCustomerId = null; // Track the cloud customer ID
                                string accountId = null; // Track the account ID
                                
                                // For walk-in loyalty, ensure we have a cloud customer ID for sync operations
                                if (isWalkInLoyalty && (!string.IsNullOrEmpty(payment.CloudId) || !string.IsNullOrEmpty(payment.Phone)))
                                {
                                    // For walk-in loyalty, we need to query the cloud to find the account ID
                                    try
                                    {
                                        // Query cloud API to get the account ID for this customer
                                        string cloudBaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                                        
                                        var httpClient = new CloudHttpClient(cloudSettings, cloudBaseUrl);

                                        // A CloudId in the body takes priority over Phone. The
                                        // account lookup falls back to the customer id itself when
                                        // the response has no data or no accountId.
                                        if (!string.IsNullOrEmpty(payment.CloudId))
                                        {
                                            // Use the CloudId from the payment which should contain the walk-in reference
                                            cloudCustomerId = payment.CloudId;
                                            Logger.Info($"Using cloud customer ID: {cloudCustomerId} for loyalty transaction");
                                        
                                            Logger.Info($"Looking up accountId for cloud customer with ID: {cloudCustomerId}");
                                            // The response is dynamic, so a shape without data or
                                            // accountId is handled by the null checks below rather
                                            // than by typed parsing.
                                            var customerResponse = httpClient.GetAsync<dynamic>(
                                                $"loyalty/customer/{cloudCustomerId}").GetAwaiter().GetResult();
                                            
                                            Logger.Info($"Cloud customer lookup response: {JsonConvert.SerializeObject(customerResponse)}");
                                            
                                            if (customerResponse != null && customerResponse.data != null)
                                            {
                                                // Extract account ID from the response
                                                if (customerResponse.data.accountId != null)
                                                {
                                                    accountId = customerResponse.data.accountId.ToString();
                                                    Logger.Info($"Found accountId: {accountId} for customer with ID: {cloudCustomerId}");
                                                }
                                                else
                                                {
                                                    Logger.Info($"No accountId found in cloud response for customer ID: {cloudCustomerId}");
                                                    accountId = cloudCustomerId; // Use the ID as fallback
                                                }
                                            }
                                            else
                                            {
                                                Logger.Info($"No customer found in cloud for ID: {cloudCustomerId}");
                                                accountId = cloudCustomerId; // Use the ID as fallback
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(payment.Phone))
                                        {
                                            // Look up the cloud customer by phone number
                                            Logger.Info($"Looking up cloud customer by phone: {payment.Phone}");
                                            // The phone lookup uses the first customer in data,
                                            // and takes its ids only when both id and accountId
                                            // are present.
                                            var phoneResponse = httpClient.GetAsync<dynamic>(
                                                $"loyalty/customer/phone/{payment.Phone}").GetAwaiter().GetResult();

                                            Logger.Info($"Cloud customer phone lookup response: {JsonConvert.SerializeObject(phoneResponse)}");

                                            if (phoneResponse?.data != null)
                                            {
                                                var customers = phoneResponse.data;
                                                if (customers != null && customers.Count > 0)
                                                {
                                                    var customer = customers[0];
                                                    if (customer?.id != null && customer?.accountId != null)
                                                    {
                                                        cloudCustomerId = customer.id.ToString();
                                                        accountId = customer.accountId.ToString();
                                                        Logger.Info($"Found customer ID: {cloudCustomerId} and accountId: {accountId} for phone: {payment.Phone}");
                                                    }
                                                    else
                                                    {
                                                        Logger.Info($"Customer found but missing id or accountId for phone: {payment.Phone}");
                                                        // When the lookup cannot produce ids, marker strings
                                                        // are stored instead. They are non-null, so the ??
                                                        // fallbacks below send them to the cloud as
                                                        // CustomerId and AccountId in place of the local
                                                        // customer id.
                                                        cloudCustomerId = "PHONE_LOOKUP_INCOMPLETE";
                                                        accountId = "PHONE_LOOKUP_INCOMPLETE";
                                                    }
                                                }
                                                else
                                                {
                                                    Logger.Info($"No customers found for phone: {payment.Phone}");
                                                    // No customers for the phone stores the
                                                    // PHONE_NOT_FOUND marker in both ids.
                                                    cloudCustomerId = "PHONE_NOT_FOUND";
                                                    accountId = "PHONE_NOT_FOUND";
                                                }
                                            }
                                            else
                                            {
                                                Logger.Info($"No data returned from phone lookup for: {payment.Phone}");
                                                // A response without data stores the
                                                // PHONE_LOOKUP_FAILED marker in both ids.
                                                cloudCustomerId = "PHONE_LOOKUP_FAILED";
                                                accountId = "PHONE_LOOKUP_FAILED";
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Exception(ex);
                                        Logger.Error($"Error looking up accountId for cloud customer: {ex.Message}");
                                        // Any exception in either lookup path is logged and leaves
                                        // the LOOKUP_ERROR marker in both ids; it does not fail
                                        // the payment.
                                        cloudCustomerId = "LOOKUP_ERROR";
                                        accountId = "LOOKUP_ERROR";
                                    }
                                }
                                else if (!isWalkInLoyalty && loyaltyID != null && loyaltyID > 0)
                                {
                                    // For regular loyalty customers, get the cloud ID from the loyaltyCustomers table
                                    var customer = DB.Select<LoyaltyCustomers>().Where(c => c.Id == loyaltyID).ToOne();
                                    // Regular customers need no HTTP call. Their cloud id is read
                                    // from the local row, and accountId stays null, so AccountId
                                    // falls back to this cloud id.
                                    if (customer != null && !string.IsNullOrEmpty(customer.CloudId))
                                    {
                                        cloudCustomerId = customer.CloudId;
                                        Logger.Info($"Found cloud ID {cloudCustomerId} for local customer {loyaltyID}");
                                    }
                                }

                                #region loyalty payment
                                // Redemption branch for payment method 4: logs the points spent,
                                // lowers the customer's balance, then reports the redemption to
                                // the cloud.
                                if (payment.PaymentMethod == 4 && loyaltyID != null && loyaltyID > 0)
                                {
                                    Logger.Info($"Processing loyalty redemption for customer {loyaltyID}, points: {payment.Points}");
                                    
                                    // Type 2 marks a redemption log and Type 1 an earn log, the
                                    // same Type values sent to the cloud. Cost is the full paid
                                    // amount from the body, and TransId links the log to the
                                    // inserted payment.
                                    LoyaltyPointsLogs loyaltyPointsLog = new LoyaltyPointsLogs();
                                    loyaltyPointsLog.Type = 2;
                                    loyaltyPointsLog.CustomerId = (uint)loyaltyID;
                                    loyaltyPointsLog.OrderId = orderPayment.OrderId;
                                    loyaltyPointsLog.Cost = payment.Paid;
                                    loyaltyPointsLog.Point = payment.Points;
                                    loyaltyPointsLog.Status = 1;
                                    loyaltyPointsLog.TransId = myEntity.Id;

                                    // The log insert and the balance change share an inner
                                    // transaction, so one is not written without the other.
                                    // Example: a balance of 120 with 50 points redeemed leaves 70.
                                    DB.Transaction(() =>
                                    {
                                        DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyPointsLog);
                                        DB.Update<LoyaltyCustomers>()
                                        .Set(c => c.Points == c.Points - payment.Points)
                                        .Where(c => c.Id == loyaltyID)
                                        .ExecuteAffrows();
                                    });
                                    
                                    // Queue transaction for cloud sync
                                    if (cloudSettings != null && cloudSettings.CloudSyncEnabled && 
                                        cloudSettings.IsComponentEnabled("loyalty") && 
                                        !string.IsNullOrEmpty(cloudSettings.AccessToken) && 
                                        !string.IsNullOrEmpty(cloudSettings.MerchantId))
                                    {
                                        // Loyalty cloud sync needs cloud sync, the loyalty
                                        // component, a token and a merchant id. Failures are only
                                        // logged; the local log and balance change stay.
                                        try
                                        {
                                            // Walk-in redemptions get a fresh GUID as the cloud
                                            // transaction id, while others reuse the local log id.
                                            // Points are cast to int for the cloud model.
                                            var transactionCloudModel = new Sync.Models.CloudLoyaltyTransactionModel
                                            {
                                                Id = isWalkInLoyalty ? Guid.NewGuid().ToString() : loyaltyPointsLog.Id.ToString(),
                                                CustomerId = cloudCustomerId ?? loyaltyPointsLog.CustomerId.ToString(),
                                                // Use accountId if found, otherwise fall back to other values
                                                AccountId = accountId ?? cloudCustomerId ?? loyaltyPointsLog.CustomerId.ToString(),
                                                TransactionDate = DateTime.Now,
                                                Type = 2, // Redeem points
                                                Points = (int)loyaltyPointsLog.Point,
                                                Amount = loyaltyPointsLog.Cost ?? 0,
                                                OrderId = loyaltyPointsLog.OrderId?.ToString(),
                                                PaymentId = loyaltyPointsLog.TransId.ToString(),
                                                Description = $"Redeemed {loyaltyPointsLog.Point} points for order #{loyaltyPointsLog.OrderId}",
                                                Status = 1,
                                                MerchantId = cloudSettings.MerchantId,
                                                StoreId = cloudSettings.StoreId
                                            };
                                            
                                            Logger.Info($"Creating loyalty redemption transaction - CustomerId: {transactionCloudModel.CustomerId}, AccountId: {transactionCloudModel.AccountId}");
                                            
                                            // Create idempotency key for loyalty transaction
                                            string idempotencyKey = _syncRepository.GenerateIdempotencyKey(
                                                "LoyaltyTransaction",
                                                loyaltyPointsLog.Id.ToString(),
                                                SyncOperation.Create);
                                            
                                            // The record id and the idempotency key both come from
                                            // the local log id, with Create as the operation.
                                            var syncResult = _loyaltyTransactionCloudClient.SyncAsync(
                                                loyaltyPointsLog.Id.ToString(),
                                                transactionCloudModel,
                                                SyncOperation.Create,
                                                idempotencyKey).GetAwaiter().GetResult();
                                            
                                            // Update local record with cloud ID if successful
                                            string cloudId = syncResult.cloudId;
                                            // The cloud id is written with raw SQL into the
                                            // cloud_id column the constructor ensured; if the sync
                                            // fails, the log keeps no cloud id.
                                            if (syncResult.success && !string.IsNullOrEmpty(cloudId))
                                            {
                                                // Store the cloud ID in the local records
                                                string sql = "UPDATE loyalty_points_logs SET cloud_id = @cloudId WHERE id = @id";
                                                DB.Ado.ExecuteNonQuery(sql, new { cloudId, id = loyaltyPointsLog.Id });
                                                
                                                Logger.Info($"Updated loyalty transaction {loyaltyPointsLog.Id} with redemption ID {cloudId}");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Exception(ex);
                                            Logger.Error($"Cloud sync failed for loyalty redemption: {ex.Message}");
                                        }
                                    }
                                }
                                else if (payment.PaymentMethod != 4 && loyaltyID != null && loyaltyID > 0 && price > 0)
                                {
                                    // Earn branch: runs only for payment methods other than
                                    // loyalty, with a positive amount and an active POINT rule.
                                    var loyaltyRules = DB.Select<LoyaltyRules>().ToList();
                                    // Rules are loaded in full and filtered in memory; only the
                                    // first POINT rule counts.
                                    var loyaltyRule = loyaltyRules.Where(r => r.Key == "POINT").FirstOrDefault();
                                    if (loyaltyRule != null && loyaltyRule.Status == 1)
                                    {
                                        // Rule Data is JSON with Points and Value fields. Invalid
                                        // JSON throws and fails the whole request with 400, and a
                                        // Value of zero makes the division throw with the same
                                        // result.
                                        var ruleData = JObject.Parse(loyaltyRule.Data);
                                        decimal ratio = Convert.ToDecimal(ruleData["Points"]) / Convert.ToDecimal(ruleData["Value"]);
                                        // Points are the price times Points/Value, truncated
                                        // toward zero. Example: a rule of Points 1 and Value 10
                                        // gives a ratio of 0.1, so a 57.80 payment earns 5.78,
                                        // truncated to 5.
                                        decimal points = price * ratio;
                                        points = Math.Truncate(points);
                                        
                                        Logger.Info($"Processing loyalty earn for customer {loyaltyID}, amount: {price}, points: {points}");
                                        
                                        LoyaltyPointsLogs loyaltyPointsLog = new LoyaltyPointsLogs();
                                        loyaltyPointsLog.Type = 1;
                                        loyaltyPointsLog.CustomerId = (uint)loyaltyID;
                                        loyaltyPointsLog.OrderId = orderPayment.OrderId;
                                        loyaltyPointsLog.Cost = price;
                                        loyaltyPointsLog.Point = points;
                                        loyaltyPointsLog.Status = 1;
                                        loyaltyPointsLog.TransId = myEntity.Id;

                                        // The earned points are added both to the spendable Points
                                        // and to SalesPoints, in the same inner transaction as the
                                        // log insert.
                                        DB.Transaction(() =>
                                        {
                                            DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyPointsLog);
                                            DB.Update<LoyaltyCustomers>()
                                            .Set(c => c.Points == c.Points + points)
                                            .Set(c => c.SalesPoints == c.SalesPoints + points)
                                            .Where(c => c.Id == loyaltyPointsLog.CustomerId)
                                            .ExecuteAffrows();
                                        });
                                        
                                        // Queue transaction for cloud sync
                                        if (cloudSettings != null && cloudSettings.CloudSyncEnabled && 
                                            cloudSettings.IsComponentEnabled("loyalty") && 
                                            !string.IsNullOrEmpty(cloudSettings.AccessToken) && 
                                            !string.IsNullOrEmpty(cloudSettings.MerchantId))
                                        {
                                            try
                                            {
                                                // Same model as the redemption, but with type 1, the
                                                // earned points and the loyalty amount as Cost.
                                                var transactionCloudModel = new Sync.Models.CloudLoyaltyTransactionModel
                                                {
                                                    Id = isWalkInLoyalty ? Guid.NewGuid().ToString() : loyaltyPointsLog.Id.ToString(),
                                                    CustomerId = cloudCustomerId ?? loyaltyPointsLog.CustomerId.ToString(),
                                                    // Use accountId if found, otherwise fall back to other values
                                                    AccountId = accountId ?? cloudCustomerId ?? loyaltyPointsLog.CustomerId.ToString(),
                                                    TransactionDate = DateTime.Now,
                                                    Type = 1, // Earn points
                                                    Points = (int)loyaltyPointsLog.Point,
                                                    Amount = loyaltyPointsLog.Cost ?? 0,
                                                    OrderId = loyaltyPointsLog.OrderId?.ToString(),
                                                    PaymentId = loyaltyPointsLog.TransId.ToString(),
                                                    Description = $"Earned {loyaltyPointsLog.Point} points from order #{loyaltyPointsLog.OrderId}",
                                                    Status = 1,
                                                    MerchantId = cloudSettings.MerchantId,
                                                    StoreId = cloudSettings.StoreId
                                                };
                                                
                                                Logger.Info($"Creating loyalty earn transaction - CustomerId: {transactionCloudModel.CustomerId}, AccountId: {transactionCloudModel.AccountId}");
                                                
                                                // Create idempotency key for loyalty transaction
                                                string idempotencyKey = _syncRepository.GenerateIdempotencyKey(
                                                    "LoyaltyTransaction",
                                                    loyaltyPointsLog.Id.ToString(),
                                                    SyncOperation.Create);
                                                
                                                var syncResult = _loyaltyTransactionCloudClient.SyncAsync(
                                                    loyaltyPointsLog.Id.ToString(),
                                                    transactionCloudModel,
                                                    SyncOperation.Create,
                                                    idempotencyKey).GetAwaiter().GetResult();
                                                
                                                // Update local record with cloud ID if successful
                                                string cloudId = syncResult.cloudId;
                                                // On success the cloud id goes into cloud_id, as for
                                                // redemptions; otherwise the log stays without one.
                                                if (syncResult.success && !string.IsNullOrEmpty(cloudId))
                                                {
                                                    // Store the cloud ID in the local records
                                                    string sql = "UPDATE loyalty_points_logs SET cloud_id = @cloudId WHERE id = @id";
                                                    DB.Ado.ExecuteNonQuery(sql, new { cloudId, id = loyaltyPointsLog.Id });
                                                    
                                                    Logger.Info($"Updated loyalty transaction {loyaltyPointsLog.Id} with cloud ID {cloudId}");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Exception(ex);
                                                Logger.Error($"Cloud sync failed for loyalty earning: {ex.Message}");
                                            }
                                        }
                                    }
                                }
                                #endregion
                            });
                            // Runs after the transaction, using the row as built here, including
                            // the RefNum set for gift cards.
                            PaymentFunction.CheckPayment(orderPayment);
                            // The response body is the inserted row returned by the repository,
                            // not orderPayment.
                            string myResult = SerializeData(myEntity);

                            if (orderPayment.OrderId != 0)
                            {
                                // Only payments tied to an order notify clients, passing the table
                                // id from the body and the OperatorID header value.
                                NotifyClient(payment.OrderId, payment.TableId, opID, 1);
                            }

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(myResult, myRequest, myResponse);
                        }
                    }
                }
                catch (WarningException e)
                {
                    // A WarningException, raised when the order's Locked value no longer matches,
                    // is answered with 200 and its message as body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // All other failures, including header, balance, gift card and rule errors,
                    // return 400 with the exception message as body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
        }
    }
}
