/*
 * Pushes locally stored orders and order payments to a cloud API in batches. StartAutoSync reads
 * the cloud settings row, caches its token, store id and merchant id in instance fields, then runs
 * SyncOrder and after it SyncOrderPayment against the configured base URL. Each sync takes the
 * pending ids from a Redis set, loads up to 100 matching MySQL rows at a time, maps them into
 * transfer models and posts them as JSON with the credential headers. Ids leave the set only when
 * the response body is exactly "1", so a failed batch is retried on a later run.
 */
using CallerID;
using Flurl.Http;
using FreeSql;
using FreeSql.Internal;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Tables;
using ralnoTia.Entity.User;
using ralnoTia.Helper;
using ralnoTia.Models.SyncOrder;
using ralnoTia.Models.SyncOrderPayment;
using ralnoTia.Service;
using Convert = System.Convert;

namespace ralnoTia.Service
{
    /// <summary>
    /// The instance fields are filled by StartAutoSync and read by both sync methods, so the
    /// private syncs depend on StartAutoSync having loaded the settings first.
    /// </summary>
    public class SyncLocalOrdersService
    {
        // Static semaphore that all instances share
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Sent as the "Token" header on every sync request.
        /// </summary>
        private string token;
        private string storeId;
        private string merchantId;

        private readonly LogHelper logger = new LogHelper(typeof(SyncLocalOrdersService));
        /// <summary>
        /// Intended to be called repeatedly; each call drains whatever ids are pending in the two
        /// Redis sets at that moment.
        /// </summary>
        public async Task StartAutoSync()
        {
            // A call that arrives while another sync holds the semaphore returns at once and is
            // dropped, not queued, even when it comes from a different instance.
            if (await semaphore.WaitAsync(0)) // Try to acquire the semaphore without waiting
            {
                try
                {
                    // With no settings row, First() yields null and nothing is synced on this run.
                    var setting = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    if (setting != null)
                    {
                        this.token = setting.JwtToken;
                        this.storeId = setting.StoreId;
                        this.merchantId = setting.MerchantId;
                        var link = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                        try
                        {
                            // Orders go first; an exception here is rethrown to the outer catch,
                            // so the payment sync is skipped for this run.
                            await this.SyncOrder(link);

                        }
                        catch (Exception ex)
                        {
                            throw ex;

                        }


                        try
                        {
                            await this.SyncOrderPayment(link);

                        }
                        catch (Exception ex)
                        {
                            throw ex;

                        }
                        
                    }



                }
                catch (Exception ex)
                {
                    // Only the message is logged; the loop state is lost, but ids from batches
                    // that did not finish are still in their Redis set for the next run.
                    Logger.Exception(ex.Message);
                }
                finally
                {
                    semaphore.Release(); // Always release the semaphore when done
                }
            }
            // Else do nothing if semaphore isn't acquired
        }

        /// <summary>
        /// Same batch-and-confirm pattern as SyncOrder, plus a one-minute pause after each batch.
        /// </summary>
        private async Task SyncOrderPayment(string link)
        {
            var apiUrl = $"{link}/SyncOrderPayment";
            var uri = new Uri(apiUrl);
            string fixedUrl = uri.Scheme + "://" + uri.Authority + uri.AbsolutePath.Replace("//", "/");

            // The set holds payment ids as strings; this snapshot is taken once, so ids added
            // during the run wait for the next call.
            var paymentIds = CSRedisORM.DB.SMembers("OrderPayments");
            List<MerchantStoreTransactionModel> paymentLists = new List<MerchantStoreTransactionModel>();
            if (paymentIds != null && paymentIds.Any())
            {
                const int batchSize = 100;
                // Walks the snapshot in slices, e.g. 250 ids give batches of 100, 100 and 50.
                for (int i = 0; i < paymentIds.Length; i += batchSize)
                {
                    // The list is reused per batch, so each POST carries only the current batch.
                    paymentLists.Clear();
                    var batchIds = paymentIds.Skip(i).Take(batchSize).ToArray();
                    // Ids are matched as strings against Id.ToString(); an id with no row simply
                    // yields no model.
                    var payments = MySqlORM.DB.Select<OrderPayments>().Where(o => batchIds.Contains(o.Id.ToString())).ToList();

                    foreach (var payment in payments)
                    {
                        var paymentSyncModel = new MerchantStoreTransactionModel();
                        paymentSyncModel.RefId = payment.Id.ToString();
                        paymentSyncModel.Amount = payment.Paid;
                        paymentSyncModel.ApproveAmount = payment.ApprovedAmount;
                        paymentSyncModel.MerchantId = this.merchantId;
                        paymentSyncModel.StoreId = this.storeId;
                        paymentSyncModel.AuthCode = payment.AuthCode;
                        paymentSyncModel.BatchId = payment.BatchId.ToString();
                        paymentSyncModel.CardHolder = payment.CardHolder;
                        paymentSyncModel.CardNum = payment.CardNum;
                        paymentSyncModel.CardTag = payment.CardTag;
                        paymentSyncModel.CardType = payment.CardType;
                        paymentSyncModel.Cdp = payment.Cdp;
                        paymentSyncModel.Change = payment.Change;
                        paymentSyncModel.EcrRefNum = payment.EcrRefNum;
                        paymentSyncModel.Notes = payment.Notes;
                        paymentSyncModel.OrderId = payment.OrderId.ToString();
                        // The numeric payment method is sent as the transaction type.
                        paymentSyncModel.TransType = (sbyte)payment.PaymentMethod;
                        // A null OperatorId is sent as the default value.
                        paymentSyncModel.OperatorId = (int)payment.OperatorId.GetValueOrDefault();
                        // One extra query per payment; when no user matches, the null-conditional
                        // leaves OperatorName null.
                        paymentSyncModel.OperatorName = MySqlORM.DB.Select<UserList>().Where(o=>o.Id == payment.OperatorId).First()?.Name;
                        paymentSyncModel.Status = payment.Status;
                        // CreatedAt is converted to UTC while UpdatedAt is sent as stored.
                        paymentSyncModel.CreatedAt = payment.CreatedAt.ToUniversalTime();
                        paymentSyncModel.UpdatedAt = payment.UpdatedAt;
                        paymentSyncModel.Tips = new MerchantStoreTransactionTipModel { Amount = payment.Tips };
                        paymentLists.Add(paymentSyncModel);
                    }
                    var data = JsonConvert.SerializeObject(paymentLists);
                   
                    // AllowAnyHttpStatus keeps error statuses from throwing, so the body is read
                    // whatever the status; a network failure still throws and ends the run.
                    var content = await fixedUrl.WithHeader("Token", this.token)
                        .WithHeader("merchant-id", this.merchantId)
                        .WithHeader("store-id", this.storeId)
                        .AllowAnyHttpStatus()
                        .PostJsonAsync(paymentLists)
                        .ReceiveString();

                    // Only an exact "1" body confirms the batch; e.g. a body of "1" with a
                    // trailing newline or a JSON string "\"1\"" leaves the ids pending.
                    if (content == "1")
                    {
                        // Removes every id of the batch, including ids that had no matching row,
                        // so such ids are not retried forever.
                        CSRedisORM.DB.SRem("OrderPayments", batchIds);
                    }
                    // The pause follows every batch, the last included, so e.g. 250 pending ids
                    // keep the semaphore held for at least three minutes.
                    await Task.Delay(TimeSpan.FromMinutes(1));
                }
            }
        }        
        /// <summary>
        /// Builds one nested order model per order, with items, modifiers, fees, taxes, discounts,
        /// table and address, and posts them in batches of 100 with no pause between batches.
        /// </summary>
        private async Task SyncOrder(string link)
        {
            var apiUrl = $"{link}/SyncOrder";
            var uri = new Uri(apiUrl);
            string fixedUrl = uri.Scheme + "://" + uri.Authority + uri.AbsolutePath.Replace("//", "/");
            List<MerchantStoreOrdersModel> orderLists = new List<MerchantStoreOrdersModel>();
            // Snapshot of pending order ids; removal happens per confirmed batch below.
            var orderIds = CSRedisORM.DB.SMembers("OrderLists");
            if (orderIds != null && orderIds.Any())
            {
                const int batchSize = 100;
                for (int i = 0; i < orderIds.Length; i += batchSize)
                {
                    orderLists.Clear();
                    var batchIds = orderIds.Skip(i).Take(batchSize).ToArray();
                    // IncludeMany loads each order's items and each item's additionals, so the
                    // loops below can walk them without querying per item.
                    var orders = MySqlORM.DB.Select<OrderLists>().Where(o => batchIds.Contains(o.Id.ToString())).IncludeMany(o => o.OrderItemList, then => then.IncludeMany(item => item.Additionals)).ToList();
                    foreach (var order in orders)
                    {
                        var orderSyncModel = new MerchantStoreOrdersModel();
                        // Every nested model is created up front so the assignments below never
                        // meet a null; sections with no data are sent as empty objects or lists.
                        orderSyncModel.OrderTypes = new List<MerchantStoreOrderTypesModel>();
                        orderSyncModel.Tips = new MerchantStoreOrderTipsModel();
                        orderSyncModel.Gratuity = new MerchantStoreOrderGratuityModel();
                        orderSyncModel.Table = new MerchantStoreOrderTablesModel();
                        orderSyncModel.Fees = new List<MerchantStoreOrderFeesModel>();
                        orderSyncModel.Cdp = new List<MerchantStoreOrderCdpModel>();
                        orderSyncModel.Table = new MerchantStoreOrderTablesModel();
                        orderSyncModel.Taxes = new List<MerchantStoreOrderTaxesModel>();
                        orderSyncModel.Discounts = new List<MerchantStoreOrderDiscountsModel>();
                        orderSyncModel.Operator = new MerchantStoreOrderOperatorsModel();
                        orderSyncModel.Items = new List<MerchantStoreOrderItemsModel>();
                        orderSyncModel.Address = new MerchantStoreOrderAddressModel();
                        orderSyncModel.MerchantId = this.merchantId;
                        orderSyncModel.StoreId = this.storeId;
                        orderSyncModel.Ticket = order.TicketNum;
                        // Seat is set from the order here and set again below only when the table
                        // is found.
                        orderSyncModel.Table.Seat = Convert.ToInt32(order.Seats);
                        orderSyncModel.Subtotal = order.Subtotal;
                        orderSyncModel.Tips.Amount = order.Tips;
                        orderSyncModel.Gratuity.Amount = order.Gratuity;
                        orderSyncModel.OrderDate = order.CreatedAt.ToUniversalTime();
                        // Two CDP entries are always sent: type 1 with zero and type 2 carrying
                        // the order's Cdp amount.
                        orderSyncModel.Cdp.Add(new MerchantStoreOrderCdpModel { Type = 1, Amount = 0 });
                        orderSyncModel.Cdp.Add(new MerchantStoreOrderCdpModel { Type = 2, Amount = order.Cdp });
                        // The code is sent both as a number and as the label from
                        // GetOrderTypeName.
                        orderSyncModel.OrderTypes.Add(new MerchantStoreOrderTypesModel { Name = GetOrderTypeName(order.OrderType), Type = (sbyte)order.OrderType });
                        orderSyncModel.Total = order.Total;
                        orderSyncModel.OrderNote = order.Notes;
                        orderSyncModel.RefId = order.Id.ToString();
                        // Lookup by primary key; when no user is found, the operator name and id
                        // stay null.
                        var Operator = MySqlORM.DB.Select<UserList>(order.OperatorId).ToOne();
                        if (Operator != null)
                        {
                            orderSyncModel.Operator.OperatorName = Operator.Name;
                            orderSyncModel.Operator.OperatorId = Operator.Id.ToString();
                        }

                        // Both fee entries are always sent, even when an amount is zero.
                        orderSyncModel.Fees.Add(new MerchantStoreOrderFeesModel { Amount = order.DeliveryFee, Key = "DeliveryFee" });
                        orderSyncModel.Fees.Add(new MerchantStoreOrderFeesModel { Amount = order.ServiceFee, Key = "ServiceFee" });

                        orderSyncModel.Payment = order.PaymentStatus;
                        orderSyncModel.Status = order.Status;
                        orderSyncModel.CheckIn = order.CheckIn;
                        orderSyncModel.CheckOut = order.CheckOut;
                        // The platform name is looked up only when the order has one.
                        if (order.Platform.HasValue)
                        {
                            var pf = MySqlORM.DB.Select<PlatformLists>(order.Platform).ToOne();
                            if (pf != null)
                                orderSyncModel.Platform = pf.Name;
                        }
                        // Unlike OrderDate, which is the same value in UTC, CreatedAt is sent as
                        // stored.
                        orderSyncModel.CreatedAt = order.CreatedAt;
                        orderSyncModel.UpdatedAt = order.UpdatedAt;
                        // Zone and table are looked up separately; a missing row leaves its floor
                        // or table fields empty.
                        var zone = MySqlORM.DB.Select<Zones>(order.Zone).ToOne();
                        if (zone != null)
                        {
                            orderSyncModel.Table.FloorId = zone.Id.ToString();
                            orderSyncModel.Table.FloorName = zone.Name;

                        }
                        var table = MySqlORM.DB.Select<ZoneTables>(order.TableId).ToOne();
                        if (table != null)
                        {
                            orderSyncModel.Table.TableId = table.Id.ToString();
                            orderSyncModel.Table.TableName = table.Name;
                            orderSyncModel.Table.Seat = order.Seats;
                        }

                       
                        // One tax entry and two discount entries with fixed keys are always sent;
                        // only the order-level discount carries a name.
                        orderSyncModel.Taxes.Add(new MerchantStoreOrderTaxesModel { Amount = order.Tax, Name = order.TaxName });
                        orderSyncModel.Discounts.Add(new MerchantStoreOrderDiscountsModel { Amount = order.OrderDiscount, Key = "OrderDiscount", Name = order.OrderDiscountTag });
                        orderSyncModel.Discounts.Add(new MerchantStoreOrderDiscountsModel { Amount = order.ItemDiscount, Key = "ItemDiscount" });

                        if (order.OrderItemList != null)
                        {
                            foreach (var item in order.OrderItemList)
                            {

                                var orderItem = new MerchantStoreOrderItemsModel();
                                orderItem.Additionals = new List<MerchantStoreOrderItemAdditionalsModel>();
                                orderItem.Name = item.ItemName;
                                orderItem.ItemId = item.ItemId.ToString();
                                orderItem.Price = item.Price;
                                orderItem.Amount = item.Total;
                                orderItem.Note = item.Notes;
                                orderItem.Quantity = item.Quantity;
                                orderItem.ItemType = item.ItemType;
                                orderItem.Status = item.Status;
                                // Only the first category mapping of the item is used, so an item
                                // in several categories reports just one of them.
                                var categoryToItem = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(x => x.ItemId == item.ItemId).First();
                                if (categoryToItem != null)
                                {
                                    var category = MySqlORM.DB.Select<MenuCategories>().Where(x => x.Id == categoryToItem.CategoryId).First();
                                    if (category != null)
                                    {
                                        orderItem.CategoryId = category.Id.ToString();
                                        orderItem.CategoryName = category.Name;
                                    }
                                }
                                // Each additional becomes a modifier line with its own price,
                                // quantity and total.
                                if (item.Additionals != null)
                                {
                                    var additionals = new List<MerchantStoreOrderItemAdditionalsModel>();
                                    foreach (var additional in item.Additionals)
                                    {
                                        var modifier = new MerchantStoreOrderItemAdditionalsModel();
                                        modifier.Name = additional.ItemName;
                                        modifier.Price = additional.Price;
                                        modifier.Quantity = additional.Quantity;
                                        modifier.Amount = additional.Total;
                                        modifier.Status = additional.Status;
                                        modifier.Addons = new List<MerchantStoreOrderItemAdditionalAddonsModel>();
                                        
                                        // A tag becomes a single addon, priced at TagPrice or 0
                                        // when TagPrice is null.
                                        if (!string.IsNullOrEmpty(additional.Tag))
                                            modifier.Addons.Add(new MerchantStoreOrderItemAdditionalAddonsModel { Amount = additional.TagPrice.GetValueOrDefault(), Name = additional.Tag });
                                        additionals.Add(modifier);
                                    }
                                    orderItem.Additionals = additionals;
                                }

                                orderSyncModel.Items.Add(orderItem);
                            }
                        };
                        // CustomerAddress is stored as JSON; malformed JSON throws here and ends
                        // the whole run through StartAutoSync's catch, leaving this batch's ids
                        // pending.
                        if (!string.IsNullOrEmpty(order.CustomerAddress))
                        {
                            var address = JsonConvert.DeserializeObject<Customers>(order.CustomerAddress);
                            // An address without a customer name is ignored, leaving the empty
                            // address object.
                            if (address != null && !string.IsNullOrEmpty(address.Name))
                            {

                                var customer = new MerchantStoreOrderAddressModel();
                                customer.Street = address.Street;
                                customer.Optional = address.Optional;
                                customer.City = address.City;
                                customer.States = address.State;
                                customer.CustomerName = address.Name;
                                customer.Zipcode = address.Zip;
                                customer.PhoneNumber = address.Phone;
                                orderSyncModel.Address = customer;
                            }
                        }
                        orderSyncModel.Station = order.Station;
                        orderLists.Add(orderSyncModel);
                    }
                    var data = JsonConvert.SerializeObject(orderLists);
                    // Same request as for payments; error statuses do not throw, so only the body
                    // decides whether the batch is confirmed.
                    var content = await fixedUrl.WithHeader("Token", this.token)
                        .WithHeader("merchant-id", this.merchantId)
                        .WithHeader("store-id", this.storeId)
                        .AllowAnyHttpStatus()
                        .PostJsonAsync(orderLists)
                        .ReceiveString();
                    // On anything but "1" the batch ids remain in "OrderLists" and the loop moves
                    // on to the next batch.
                    if (content == "1")
                    {
                        CSRedisORM.DB.SRem("OrderLists", batchIds);
                    }
                }

            }

        }

        /// <summary>
        /// Maps order type codes 1 to 9 to display labels; any other code, including 0 and
        /// negatives, gives "Default".
        /// </summary>
        private string GetOrderTypeName(int orderType)
        {
            switch (orderType)
            {
                case 1:
                    return "Dine In";
                case 2:
                    return "To Go";
                case 3:
                    return "Pick Up";
                case 4:
                    return "Delivery";
                case 5:
                    return "Walk In";
                case 6:
                    return "Drive Thru";
                case 7:
                    return "Retail";
                case 8:
                    return "Online Pick Up";
                case 9:
                    return "Online Delivery";
                default:
                    return "Default";
            }
        }

    }
}
