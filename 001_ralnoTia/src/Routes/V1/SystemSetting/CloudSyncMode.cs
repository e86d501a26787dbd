/*
 * Exposes three HTTP endpoints for the cloud sync settings, which are kept in a single
 * SystemCloudSettings row. A GET returns the stored flag, the connected components and a machine
 * code read from a base64 JSON licence file next to the executable. A POST updates that row from a
 * JSON body and, when sync is on and "loyalty" is among the components, pushes local loyalty rules
 * that have no CloudId to the cloud. The same POST also ensures a recurring local-order sync task
 * exists on MainWindow and, only when enabling, starts the sync services. A second GET reports
 * whether one named component is enabled.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Services;
using ralnoTia.Sync.Repositories;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.Order;
using FreeScheduler;
using ralnoTia.Service;

namespace ralnoTia.Routes.V1.SystemSetting
{
    /// <summary>
    /// Handles cloud sync mode operations including get and set status
    /// </summary>
    public class CloudSyncMode : BaseRoute
    {
        /// <summary>
        /// Route path derived from this class by GetRoutePath; the two main handlers register on
        /// it, and the per-component check registers on it plus a suffix.
        /// </summary>
        private string route;
        /// <summary>
        /// Static, so all instances share one service; the scheduler callback creates it on its
        /// first run and reuses it on later runs.
        /// </summary>
        private static SyncLocalOrdersService syncLocalOrdersService;
        
        public CloudSyncMode()
        {
            route = GetRoutePath(this);

            // GET: Get current cloud sync status
            Route.Add(route, (request, response, data) =>
            {
                try
                {
                    // Only the first SystemCloudSettings row is read, here and in the other
                    // handlers, so the table is treated as holding one settings record.
                    var settings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    
                    if (settings == null)
                    {
                        // Create default settings if none exist
                        settings = new SystemCloudSettings { CloudSyncEnabled = false };
                        // The default row is written before the licence file is read, so it
                        // persists even if the licence read below throws and the client gets a
                        // 400.
                        MySqlORM.DB.Insert(settings).ExecuteAffrows();
                    }

                    // The licence file is looked up in the application's base directory; if it is
                    // missing, ReadAllText throws and the catch below returns a 400.
                    string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "key.lic");
                    string base64 = File.ReadAllText(filePath, System.Text.Encoding.Default);
                    // The file holds base64 text that decodes to UTF-8 JSON; invalid base64 throws
                    // FormatException, which also ends in a 400.
                    byte[] bytes = Convert.FromBase64String(base64);
                    string json = System.Text.Encoding.UTF8.GetString(bytes);

                    dynamic parsed = JsonConvert.DeserializeObject(json);
                    // The null-conditional chain yields a null machine code when RegBase or
                    // MachineCode is absent, instead of throwing.
                    string machineCode = parsed?.RegBase?.MachineCode;

                    string responseDataStr = SerializeData(new
                    {
                        cloudSyncEnabled = settings.CloudSyncEnabled,
                        machineCode = machineCode,
                        connectedComponents = settings.ConnectedComponents
                    });

                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.OK);

                    // GZipResponse writes the serialized body; the content type, CORS headers and
                    // status code must be set on the response before this call.
                    GZipResponse(responseDataStr, request, response);
                }
                catch (Exception exc)
                {
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.BadRequest);

                    // The error body is the raw exception message, not a serialized object.
                    GZipResponse(exc.Message, request, response);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // POST: Set cloud sync status
            Route.Add(route, async (request, response, data) =>
            {
                try
                {
                    using (Stream body = request.InputStream)
                    using (StreamReader reader = new StreamReader(body, request.ContentEncoding))
                    {
                        // The whole request body is read as text using the encoding the request
                        // declares.
                        string stringJSON = reader.ReadToEnd();
                        
                        dynamic req = JsonConvert.DeserializeObject<dynamic>(stringJSON);
                        
                        // A missing or null cloudSyncEnabled cannot be converted to bool through
                        // dynamic, so it throws and the request gets a 400 before anything is
                        // saved.
                        bool newStatus = req.cloudSyncEnabled;
                        
                        string token = null;
                        string jwtToken = null;
                        string merchantId = null;
                        string storeId = null;

                        // Each optional field is copied only when present; the explicit string
                        // casts turn JSON values into strings.
                        if (req.token != null)
                            token = (string)req.token;
                        
                        if (req.jwtToken != null)
                            jwtToken = (string)req.jwtToken;

                        if (req.merchantId != null)
                            merchantId = (string)req.merchantId;

                        if (req.storeId != null)
                            storeId = (string)req.storeId;

                        List<string> connectedComponents = null;
                        if (req.connectedComponents != null)
                        {
                            // The dynamic JSON array is round-tripped through serialization to get
                            // a typed List<string>; a non-array value makes this throw.
                            connectedComponents = JsonConvert.DeserializeObject<List<string>>(
                                JsonConvert.SerializeObject(req.connectedComponents)
                            );
                        }

                        var setting = MySqlORM.DB.Select<SystemCloudSettings>().First();

                        if (setting == null)
                        {
                            setting = new SystemCloudSettings();
                        }

                        // The stored flag is captured before it is overwritten, so later steps can
                        // tell a false-to-true switch from a repeat enable; a newly created row
                        // counts as previously disabled.
                        bool wasEnabled = setting.CloudSyncEnabled;
                        setting.CloudSyncEnabled = newStatus;

                        // Null or empty strings leave the stored values untouched, so a client
                        // cannot clear a stored field by sending "".
                        if (!String.IsNullOrEmpty(merchantId))
                            setting.MerchantId = merchantId;

                        if (!String.IsNullOrEmpty(storeId))
                            setting.StoreId = storeId;

                        // The body's token goes into JwtToken, while its jwtToken goes into
                        // AccessToken.
                        if (!String.IsNullOrEmpty(token))
                            setting.JwtToken = token;

                        if (!String.IsNullOrEmpty(jwtToken))
                            setting.AccessToken = jwtToken;

                        // An absent list keeps the stored components, while an empty list replaces
                        // them with none.
                        if (connectedComponents != null)
                            setting.ConnectedComponents = connectedComponents;

                        // An Id of 0 marks a row created in this request rather than loaded from
                        // the table, so it is inserted instead of updated.
                        if (setting.Id == 0)
                        {
                            MySqlORM.DB.Insert(setting).ExecuteAffrows();
                        }
                        else
                        {
                            // SetSource takes the whole entity, so every column of the existing
                            // row is rewritten from the in-memory object.
                            MySqlORM.DB.Update<SystemCloudSettings>()
                                .SetSource(setting)
                                .ExecuteAffrows();
                        }

                        bool loyaltyJustEnabled = newStatus &&
                            connectedComponents != null &&
                            connectedComponents.Contains("loyalty") &&
                            !wasEnabled;

                        // The second operand covers the first, so the push runs on every enabling
                        // POST that lists "loyalty", not only on the first one; rules that already
                        // have a CloudId are skipped below.
                        if (loyaltyJustEnabled || 
                            (newStatus && connectedComponents != null && connectedComponents.Contains("loyalty")))
                        {
                            try
                            {
                                Logger.Info("[CloudSyncMode] Loyalty component enabled. Checking if rules need to be synced to cloud...");

                                // All loyalty rules are loaded; only those without a CloudId are
                                // sent, and only the "POINT" and "REDEEM" keys are mapped, so
                                // rules with other keys are passed over without a log line.
                                var rules = MySqlORM.DB.Select<LoyaltyRules>().ToList();
                                var syncRepository = new SyncRepository();

                                var ruleCloudClient = new LoyaltyRuleCloudClient(null, null);
                                var rewardCloudClient = new LoyaltyRewardCloudClient(null, null);

                                // The rules are pushed one at a time with await, so each cloud
                                // call finishes before the next starts.
                                foreach (var rule in rules)
                                {
                                    if (string.IsNullOrEmpty(rule.CloudId))
                                    {
                                        Logger.Info($"[CloudSyncMode] Syncing loyalty rule '{rule.Name}' (Key: {rule.Key}) to cloud...");
                                        
                                        try
                                        {
                                            // Rule.Data holds rule-specific JSON; if it cannot be
                                            // parsed, the inner catch logs the error and the loop
                                            // moves on to the next rule.
                                            var ruleData = JsonConvert.DeserializeObject<dynamic>(rule.Data);
                                            
                                            // Earning rule: the stored points value becomes the
                                            // argument of the calculation expression, e.g. Points
                                            // 10 gives "perdollar(10)"; a missing Points gives
                                            // "perdollar()".
                                            if (rule.Key == "POINT")
                                            {
                                                string pointsValue = ruleData.Points?.ToString();
                                                var cloudModel = new CloudLoyaltyRuleModel
                                                {
                                                    MerchantId = setting.MerchantId,
                                                    StoreId = setting.StoreId,
                                                    Name = rule.Name,
                                                    Description = rule.Discription ?? "",
                                                    Trigger = 0,
                                                    Scope = 0,
                                                    ConditionExpression = "true",
                                                    CalculationExpression = $"perdollar({pointsValue})",
                                                    IsActive = rule.Status == 1,
                                                    Priority = 1,
                                                    Stackable = false
                                                };

                                                // The key is built from the entity type, the local
                                                // rule id and the Create operation, so retrying the
                                                // same rule yields the same key.
                                                string idempotencyKey = syncRepository.GenerateIdempotencyKey(
                                                    "LoyaltyRule", 
                                                    rule.Id.ToString(), 
                                                    SyncOperation.Create);

                                                var (success, cloudId) = await ruleCloudClient.SyncAsync(
                                                    rule.Id.ToString(), 
                                                    cloudModel, 
                                                    SyncOperation.Create, 
                                                    idempotencyKey);

                                                // The CloudId is stored only on success with a
                                                // non-empty id; otherwise the rule stays without one
                                                // and is tried again on a later enabling POST.
                                                if (success && !string.IsNullOrEmpty(cloudId))
                                                {
                                                    MySqlORM.DB.Update<LoyaltyRules>()
                                                        .Where(r => r.Id == rule.Id)
                                                        .Set(r => r.CloudId == cloudId)
                                                        .ExecuteAffrows();
                                                    
                                                    Logger.Info($"[CloudSyncMode] Successfully synced earning rule '{rule.Name}' to cloud with ID: {cloudId}");
                                                }
                                            }
                                            else if (rule.Key == "REDEEM")
                                            {
                                                // Redemption rule: both Points and Value must be
                                                // present and numeric, because the int.Parse and
                                                // decimal.Parse below throw on null or bad input,
                                                // which the per-rule catch logs.
                                                string pointsValue = ruleData.Points?.ToString();
                                                string cashValue = ruleData.Value?.ToString();
                                                
                                                // A redemption rule becomes a reward with a fixed
                                                // name and description; its status maps 1 to 1 and
                                                // any other value to 0.
                                                var cloudModel = new CloudLoyaltyRewardModel
                                                {
                                                    MerchantId = setting.MerchantId,
                                                    StoreId = setting.StoreId,
                                                    Name = "Points to Dollar Conversion",
                                                    Description = "Convert your loyalty points to dollars off your purchase",
                                                    Type = 3,
                                                    PointCost = int.Parse(pointsValue),
                                                    CreditAmount = decimal.Parse(cashValue),
                                                    Status = rule.Status == 1 ? 1 : 0,
                                                    StartDate = DateTime.UtcNow,
                                                    EndDate = new DateTime(DateTime.MaxValue.Year, 12, 31, 23, 59, 59, DateTimeKind.Utc),
                                                    MaxRedemptionsPerCustomer = 0
                                                };

                                                string idempotencyKey = syncRepository.GenerateIdempotencyKey(
                                                    "LoyaltyReward", 
                                                    rule.Id.ToString(), 
                                                    SyncOperation.Create);

                                                var (success, cloudId) = await rewardCloudClient.SyncAsync(
                                                    rule.Id.ToString(), 
                                                    cloudModel, 
                                                    SyncOperation.Create, 
                                                    idempotencyKey);

                                                if (success && !string.IsNullOrEmpty(cloudId))
                                                {
                                                    MySqlORM.DB.Update<LoyaltyRules>()
                                                        .Where(r => r.Id == rule.Id)
                                                        .Set(r => r.CloudId == cloudId)
                                                        .ExecuteAffrows();
                                                    
                                                    Logger.Info($"[CloudSyncMode] Successfully synced redemption rule '{rule.Name}' to cloud with ID: {cloudId}");
                                                }
                                            }
                                        }
                                        catch (Exception ruleEx)
                                        {
                                            // A failure on one rule is logged and the loop carries
                                            // on with the remaining rules.
                                            Logger.Exception(ruleEx);
                                            Logger.Error($"[CloudSyncMode] Cloud sync failed for loyalty rule {rule.Id}: {ruleEx.Message}");
                                        }
                                    }
                                    else
                                    {
                                        Logger.Info($"[CloudSyncMode] Loyalty rule '{rule.Name}' already has cloud ID: {rule.CloudId}. Skipping sync.");
                                    }
                                }
                            }
                            catch (Exception syncEx)
                            {
                                // Errors outside the per-rule handling, such as the rule query
                                // failing, are logged only, so the settings change is still
                                // applied and the request still succeeds.
                                Logger.Exception(syncEx);
                                Logger.Error($"[CloudSyncMode] Error during loyalty rules sync: {syncEx.Message}");
                            }
                        }



                        // The scheduler is created once, on the first POST, whether that POST
                        // enables or disables sync, and it is kept on MainWindow for later
                        // requests.
                        if (MainWindow.SyncLocalOrderscheduler == null)
                        {
                            MainWindow.SyncLocalOrderscheduler =
                                new FreeSchedulerBuilder()
                                .OnExecuting(async task => {

                                    // Created lazily inside the callback, so the service is built
                                    // only when the first task runs.
                                    if (syncLocalOrdersService == null)
                                        syncLocalOrdersService = new SyncLocalOrdersService();

                                    await syncLocalOrdersService.StartAutoSync();

                                })
                                .UseTimeZone(TimeZoneInfo.Local.BaseUtcOffset)
                                .Build();                       

                            // A round count of -1 with an interval of 5 makes FreeScheduler repeat
                            // the task indefinitely every 5 seconds.
                            MainWindow.SyncLocalOrderscheduler.AddTask("SyncLocalOrder", "syncLocalOrder",-1,5);
                        }

                        if (newStatus)
                        {
                            // The sync services and metrics collection are started on every
                            // enabling POST, not just on the first transition.
                            ServiceSetup.TriggerSyncServicesInit();
                            ServiceSetup.InitializeMetricsCollectionStatic();

                            if (!wasEnabled)
                            {
                                // The initial config sync runs only when the stored flag changes
                                // from false to true; its results are not used here.
                                var results = await ServiceSetup.PerformInitialConfigSync();
                            }
                            else
                            {
                                Logger.Info("[CloudSyncMode] Cloud sync was already enabled. Skipping initial config sync.");
                            }
                        }
                        else
                        {
                            // Disabling only logs a message; nothing here stops the scheduler or
                            // the services that were started earlier.
                            Logger.Info("[CloudSyncMode] Cloud sync disabled.");
                        }
                        // The response echoes the values that were just saved, so an omitted
                        // connectedComponents returns the stored list.
                        string json = SerializeData(new
                        {
                            status = true,
                            cloudSyncEnabled = setting.CloudSyncEnabled,
                            connectedComponents = setting.ConnectedComponents
                        });

                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, request, response);
                    }
                }
                catch (Exception exc)
                {
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.BadRequest);
                    // Any exception not handled inside, including a failed save, returns a 400
                    // whose body is the exception message.
                    GZipResponse(exc.Message, request, response);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());

            // GET: Check if specific component is enabled
            Route.Add(route + "/component/{componentName}", (request, response, data) =>
            {
                try
                {
                    // The component name comes from the {componentName} segment of the route
                    // template.
                    string componentName = data["componentName"];
                    var settings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    
                    // If no settings row exists, the component is reported as disabled and no
                    // default row is created, unlike the status GET.
                    bool isEnabled = false;
                    if (settings != null)
                    {
                        // The lookup rule, such as case handling or whether sync must also be on,
                        // is decided inside SystemCloudSettings.IsComponentEnabled.
                        isEnabled = settings.IsComponentEnabled(componentName);
                    }

                    string responseDataStr = SerializeData(new
                    {
                        componentName = componentName,
                        isEnabled = isEnabled
                    });

                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.OK);

                    GZipResponse(responseDataStr, request, response);
                }
                catch (Exception exc)
                {
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.BadRequest);

                    // Failures return a 400 with the exception message as the body, as in the
                    // other handlers.
                    GZipResponse(exc.Message, request, response);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
        }
    }
}
