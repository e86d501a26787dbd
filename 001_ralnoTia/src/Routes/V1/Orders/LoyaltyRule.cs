/*
 * Exposes HTTP create, read, update and delete routes for the loyalty rules table, each answering
 * through GZipResponse with CORS headers and turning any exception into a 400 carrying the
 * exception message. GET returns every rule or one rule by id. POST and PUT save the JSON body
 * with InsertOrUpdate and then call InitCacheList.InitSetting. PUT also reads the single
 * SystemCloudSettings row and, when cloud sync is set up, pushes POINT rules to the rule cloud
 * client and REDEEM rules to the reward cloud client, writing any returned cloud id back to the
 * local row. DELETE removes a rule by id and returns the number of rows deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using SimpleHttp;
using SimpleHTTP.Common;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// Registers all of its handlers in the constructor, so building one instance is what puts the
    /// routes in place.
    /// </summary>
    public class LoyaltyRule: BaseRoute
    {
        /// <summary>
        /// Base path taken from GetRoutePath(this); the id routes append "/{id}" to it.
        /// </summary>
        private string route;
        private readonly LoyaltyRuleCloudClient _ruleCloudClient;
        private readonly LoyaltyRewardCloudClient _rewardCloudClient;
        /// <summary>
        /// Used here only to build idempotency keys for the cloud sync calls made by PUT.
        /// </summary>
        private readonly SyncRepository _syncRepository;

        public LoyaltyRule()
        {
            // The route must be set before the Route.Add calls below, because each registration
            // concatenates it.
            route = GetRoutePath(this);
            _syncRepository = new SyncRepository();
            _ruleCloudClient = new LoyaltyRuleCloudClient(null, null);
            _rewardCloudClient = new LoyaltyRewardCloudClient(null, null);

            //get value
            Route.Add(route, (myRequest, myResponse, data) => {
                // Any failure in the query or serialization falls to the catch, which returns 400
                // with the exception text instead of rule data.
                try
                {
                    // Loads the whole table with no filter or paging, so the response grows with
                    // the number of rules.
                    List<ralnoTia.Entity.Order.LoyaltyRules> myEntity = MySqlORM.DB.Select<ralnoTia.Entity.Order.LoyaltyRules>().ToList();
                    string json = SerializeData(myEntity);
                    //response to client
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    // The status and headers are set on the response before GZipResponse writes
                    // the body.
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception err)
                {
                    //response to client
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(err.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // Matches the same "/{id}" template as PUT and DELETE; the HTTP method passed last is
            // what tells them apart.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // A non-numeric or out-of-range id makes UInt64.Parse throw, which the catch
                    // turns into a 400.
                    ralnoTia.Entity.Order.LoyaltyRules myEntity = MySqlORM.DB.Select<ralnoTia.Entity.Order.LoyaltyRules>().Where(ul => ul.Id == UInt64.Parse(data["id"])).ToOne(); ;
                    string json = SerializeData(myEntity);
                    //response to client
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    // Unlike the other handlers, this one does not set a content type before
                    // responding.
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception err)
                {
                    //response to client
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(err.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());


            // POST on the base path saves the body without any cloud sync.
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        // Decodes the body with the encoding the request declares.
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            //get value
                            string stringJSON = reader.ReadToEnd();
                            // Malformed JSON throws here and ends in the 400 branch, before
                            // anything is written.
                            ralnoTia.Entity.Order.LoyaltyRules items = Newtonsoft.Json.JsonConvert.DeserializeObject<ralnoTia.Entity.Order.LoyaltyRules>(stringJSON);

                            // AddOrUpdates
                            ralnoTia.Entity.Order.LoyaltyRules result = MySqlORM.DB.GetGuidRepository<ralnoTia.Entity.Order.LoyaltyRules>().InsertOrUpdate(items);

                            // Serialize
                            string json = SerializeData(result);

                            //settings    
                            ralnoTia.Common.InitCacheList.InitSetting();

                            //response to client
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            // The response holds the entity returned by InsertOrUpdate, after
                            // InitSetting has already run.
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception err)
                {
                    //response to client
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    // Errors from deserializing, saving or InitSetting all end here.
                    GZipResponse(err.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            // An async handler, because the cloud sync awaits the client calls. Any await happens
            // inside the using blocks, so the body stream stays open for the whole handler.
            Route.Add(route + "/{id}", async (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            //get value
                            string stringJSON = reader.ReadToEnd();
                            // The record to save is taken from the body as a whole, and its Id
                            // field is what later identifies the row for the CloudId write-back.
                            ralnoTia.Entity.Order.LoyaltyRules items = Newtonsoft.Json.JsonConvert.DeserializeObject<ralnoTia.Entity.Order.LoyaltyRules>(stringJSON);

                            // Get cloud sync settings
                            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                            // Sync runs only when a settings row exists, global cloud sync is on,
                            // the "loyalty" component is enabled, and both the access token and
                            // the merchant id are non-empty; the null check covers a table with no
                            // settings row.
                            bool isCloudSyncEnabled = cloudSettings != null && 
                                                      cloudSettings.CloudSyncEnabled && 
                                                      cloudSettings.IsComponentEnabled("loyalty") &&
                                                      !string.IsNullOrEmpty(cloudSettings.AccessToken) &&
                                                      !string.IsNullOrEmpty(cloudSettings.MerchantId);

                            // AddOrUpdates locally first
                            ralnoTia.Entity.Order.LoyaltyRules myEntity = MySqlORM.DB.GetGuidRepository<ralnoTia.Entity.Order.LoyaltyRules>().InsertOrUpdate(items);

                            // Sync to cloud if enabled
                            if (isCloudSyncEnabled)
                            {
                                // The local save above is already done, so every failure in this
                                // block, including parse errors from bad Data JSON, is logged and
                                // the request still returns 200 with the saved entity.
                                try
                                {
                                    // Deserialize Data JSON to read the POINT or REDEEM values
                                    var ruleData = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(items.Data);
                                    
                                    // The Key value picks the cloud shape. Keys other than "POINT"
                                    // and "REDEEM" are saved locally and not synced.
                                    if (items.Key == "POINT")
                                    {
                                        // Points per Dollar rule
                                        string pointsValue = ruleData.Points?.ToString();
                                        // Maps the rule to a purchase-triggered, all-products
                                        // rule. For example, Data {"Points":2} gives the
                                        // CalculationExpression "perdollar(2)". IsActive is true
                                        // only when Status is 1.
                                        var pointRule = new CloudLoyaltyRuleModel
                                        {
                                            Id = items.CloudId,
                                            MerchantId = cloudSettings.MerchantId,
                                            StoreId = cloudSettings.StoreId,
                                            Name = items.Name,
                                            Description = items.Discription ?? "",
                                            Trigger = 0, // Purchase trigger
                                            Scope = 0, // All products scope
                                            ConditionExpression = "true", // No special conditions
                                            CalculationExpression = $"perdollar({pointsValue})", // Earn X points per $1
                                            IsActive = items.Status == 1,
                                            Priority = 1,
                                            Stackable = false
                                        };

                                        // Determine operation type
                                        var operation = string.IsNullOrEmpty(items.CloudId) ? 
                                            SyncOperation.Create : SyncOperation.Update;

                                        // Generate idempotency key
                                        string idempotencyKey = _syncRepository.GenerateIdempotencyKey(
                                            "LoyaltyRule",
                                            items.Id.ToString(),
                                            operation);

                                        // Perform cloud sync
                                        var (success, cloudId) = await _ruleCloudClient.SyncAsync(
                                            items.Id.ToString(),
                                            pointRule,
                                            operation,
                                            idempotencyKey);

                                        // Update local CloudId upon success
                                        if (success && !string.IsNullOrEmpty(cloudId))
                                        {
                                            // Storing the returned cloud id makes the next PUT of
                                            // this rule send Update instead of Create. The write
                                            // is skipped when the sync fails or returns no id.
                                            MySqlORM.DB.Update<LoyaltyRules>()
                                                .Where(r => r.Id == items.Id)
                                                .Set(r => r.CloudId == cloudId)
                                                .ExecuteAffrows();
                                        }
                                    }
                                    else if (items.Key == "REDEEM")
                                    {
                                        // Points Redemption Reward
                                        string pointsValue = ruleData.Points?.ToString();
                                        // Both values come from the rule's Data JSON. If either is
                                        // missing it stays null, and the int.Parse or
                                        // decimal.Parse below throws into the cloud catch.
                                        string cashValue = ruleData.Value?.ToString();
                                        
                                        // For REDEEM rules without a CloudId, create a Redemption Reward
                                        if (string.IsNullOrEmpty(items.CloudId))
                                        {
                                            // A reward is built only while the rule has no
                                            // CloudId. Once the write-back below stores an id,
                                            // later PUTs of a REDEEM rule skip reward sync. For
                                            // example, Data {"Points":100,"Value":5} gives
                                            // PointCost 100 and CreditAmount 5.
                                            var rewardModel = new CloudLoyaltyRewardModel
                                            {
                                                MerchantId = cloudSettings.MerchantId,
                                                StoreId = cloudSettings.StoreId,
                                                Name = "Points to Dollar Conversion",
                                                Description = $"Convert your loyalty points to dollars off your purchase",
                                                Type = 3, // Redemption type
                                                PointCost = int.Parse(pointsValue),
                                                CreditAmount = decimal.Parse(cashValue),
                                                Status = items.Status == 1 ? 1 : 0, // Map Active status
                                                StartDate = DateTime.UtcNow,
                                                EndDate = new DateTime(DateTime.MaxValue.Year, 12, 31, 23, 59, 59, DateTimeKind.Utc), // No end date
                                                MaxRedemptionsPerCustomer = 0 // No limit
                                            };

                                            // Determine operation type
                                            var rewardOperation = string.IsNullOrEmpty(items.CloudId) ? 
                                                SyncOperation.Create : SyncOperation.Update;

                                            // Generate idempotency key for reward
                                            string rewardKey = _syncRepository.GenerateIdempotencyKey(
                                                "LoyaltyReward",
                                                items.Id.ToString(),
                                                rewardOperation);

                                            // Perform cloud sync
                                            var (success, cloudId) = await _rewardCloudClient.SyncAsync(
                                                items.Id.ToString(),
                                                rewardModel,
                                                rewardOperation,
                                                rewardKey);

                                            // Update local CloudId upon success
                                            if (success && !string.IsNullOrEmpty(cloudId))
                                            {
                                                // The reward's cloud id goes into the same CloudId
                                                // column the POINT branch uses, which is what stops
                                                // a second reward from being created.
                                                MySqlORM.DB.Update<LoyaltyRules>()
                                                    .Where(r => r.Id == items.Id)
                                                    .Set(r => r.CloudId == cloudId)
                                                    .ExecuteAffrows();
                                            }
                                        }
                                    }
                                }
                                catch (Exception cloudEx)
                                {
                                    // Log cloud sync failure but don't fail local operation
                                    var ex = cloudEx;
                                    // The full exception is logged first, and then an error line
                                    // naming the local rule Id so the failed rule can be found.
                                    uServe.Utils.Logger.Exception(ex);
                                    // Logging is the only trace of a failed sync, because the
                                    // client still gets a success response.
                                    uServe.Utils.Logger.Error($"Cloud sync failed for loyalty rule {items.Id}: {ex.Message}");
                                }
                            }

                            //settings    
                            ralnoTia.Common.InitCacheList.InitSetting();

                            // Serialize
                            string json = SerializeData(myEntity);

                            //response to client
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            // The serialized entity is the one returned by the local
                            // InsertOrUpdate, so it does not include a CloudId written during this
                            // request.
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception err)
                {
                    //response to client
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    // Reached only by failures outside the cloud block, such as bad body JSON, a
                    // settings query error or a failed local save.
                    GZipResponse(err.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());



            // DELETE uses the same "/{id}" template as the GET and PUT routes above.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                // A bad id or a delete error turns into a 400 with the exception message.
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A new entity carrying only the path id is built so that Where(items)
                            // filters on that entity's key.
                            ralnoTia.Entity.Order.LoyaltyRules items = new ralnoTia.Entity.Order.LoyaltyRules();
                            // Parses with uint, so ids above the 32-bit range throw and end in the
                            // 400 branch.
                            items.Id = uint.Parse(data["id"]);

                            //delete
                            int myEntity = MySqlORM.DB.Delete<ralnoTia.Entity.Order.LoyaltyRules>().Where(items).ExecuteAffrows();

                            //serialize
                            string json = SerializeData(myEntity);

                            //response to client
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            // The body is the affected-row count, for example 1 when the rule
                            // existed and 0 when no row had that id.
                            GZipResponse(json, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception err)
                {
                    //response to client
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    // Same error shape as the other routes: status 400 and the raw exception
                    // message.
                    GZipResponse(err.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
