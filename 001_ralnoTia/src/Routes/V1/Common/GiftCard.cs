/*
 * Serves gift card HTTP endpoints that list, fetch, create or top up, record a transaction
 * against, and delete cards in the local database through FreeSql, and mirror changes to a cloud
 * service when cloud sync is on. Each handler reads the SystemCloudSettings row on every request
 * and uses the cloud only when that row passes the same enablement test. Reads may be answered
 * from the cloud but fall back to local data when the cloud fails. Writes commit locally first,
 * then push the card or its transaction to the cloud through two shared clients, and mark local
 * rows synced with the returned cloud id.
 */
using CSRedis;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Models;
using ralnoTia.Routes.V1.Common;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;

namespace ralnoTia.Routes.V1.Common
{
    /// <summary>
    /// Route class whose constructor registers every gift card handler. It has no other methods, so
    /// all behaviour lives in the lambdas added to Route below, and none of them runs until the
    /// router invokes it.
    /// </summary>
    public class GiftCard : BaseRoute
    {

        /// <summary>
        /// Base path, resolved once from this instance. Every pattern registered below is built
        /// from it, so changing it moves all gift card endpoints together.
        /// </summary>
        private string route;
        /// <summary>
        /// Card sync service, built in the constructor over the same SyncRepository instance that
        /// _syncRepository holds.
        /// </summary>
        private readonly GiftCardSyncService _syncService;
        /// <summary>
        /// History sync service, paired with the transaction cloud client and the shared repository
        /// instance.
        /// </summary>
        private readonly GiftCardHistorySyncService _historySyncService;
        /// <summary>
        /// Shared repository. The handlers use it to generate idempotency keys from an entity name,
        /// a card number or id, and an operation, before any local transaction runs.
        /// </summary>
        private readonly SyncRepository _syncRepository;

        public GiftCard()
        {
            // This must run before the Route.Add calls, because each pattern interpolates route.
            route = GetRoutePath(this);
            
            // Initialize sync services
            var syncRepository = new SyncRepository();
            // Both cloud clients are constructor locals captured by the handler closures. One
            // instance of each therefore serves every request for the life of this route object.
            // They are created with two null arguments and used by POST, PUT and DELETE for
            // SyncAsync.
            var cloudClient = new GiftCardCloudClient(null, null);
            var historyCloudClient = new GiftCardTransactionCloudClient(null, null);
            // Both services and the _syncRepository field share the single SyncRepository created
            // above.
            _syncService = new GiftCardSyncService(syncRepository, cloudClient);
            _historySyncService = new GiftCardHistorySyncService(syncRepository, historyCloudClient);
            _syncRepository = syncRepository;

            // GET list. Page and perpage come from path segments and filters from the query
            // string. The local result is always computed first. The cloud is then asked only when
            // sync is enabled and the query uses no keys other than startdate, enddate and card.
            // The cloud answer replaces the local one unless the call throws, returns no list, or
            // misses a searched card that exists locally.
            Route.Add($"{route}/{{page}}/{{perpage}}/filter?{{query}}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    // Check if cloud sync is enabled and giftcard component is allowed
                    var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    // Cloud sync counts as enabled only when a settings row exists, the global
                    // flag is on, the giftcard component is enabled, and both access token and
                    // merchant id are non-empty. Every handler below repeats this test on each
                    // request, so a change to the settings applies to the next call.
                    var isCloudSyncEnabled = cloudSettings != null &&
                                           cloudSettings.CloudSyncEnabled &&
                                           cloudSettings.IsComponentEnabled("giftcard") &&
                                           !string.IsNullOrEmpty(cloudSettings.AccessToken) &&
                                           !string.IsNullOrEmpty(cloudSettings.MerchantId);

                    Logger.Info($"CLOUD SYNC STATUS: {isCloudSyncEnabled}");

                    // Remove(0, 1) strips the leading '?', so a non-empty query string is
                    // expected. The whole query is lowercased, values included. Keys are therefore
                    // matched in lower case below, and card numbers and other values reach both
                    // the local filter and the cloud in lower case.
                    string requestString = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = System.Web.HttpUtility.ParseQueryString(requestString);
                    // A key repeated in the query appears once in myParam, with its values joined
                    // by commas by the NameValueCollection indexer.
                    var myParam = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    // Parse date parameters with default values
                    DateTime startDate = DateTime.Now.Date;
                    // The defaults cover today from 00:00:00 to 23:59:59 and matter only once a
                    // date key sets searchDate. Supplying only startdate ends the range at the end
                    // of today. Supplying only enddate starts it at today's midnight.
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    bool searchDate = false;

                    //筛选条件设置
                    var myJson = new JObject();
                    // The filter is built as JSON and then deserialized into FreeSql's
                    // DynamicFilterInfo, so every non-date query key becomes an AND-ed equality
                    // condition.
                    myJson.Add("Logic", "And");
                    var jarray = new JArray();

                    // Process search parameters
                    foreach (var param in myParam)
                    {
                        // Comparing against the lowercased literal makes the key match
                        // case-insensitive. DateTime.Parse throws on a malformed value, and that
                        // ends in the 400 response.
                        if (param.Key.ToLower() == "startDate".ToLower())
                        {
                            searchDate = true;
                            startDate = DateTime.Parse(param.Value);
                        }
                        else if (param.Key.ToLower() == "endDate".ToLower())
                        {
                            searchDate = true;
                            // An end date with no time part is widened to the last second of that
                            // day, so the whole day is included. For example, day D at 00:00:00
                            // becomes D 23:59:59, while D 18:30 is used exactly as given.
                            if (DateTime.Parse(param.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(param.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(param.Value);
                            }
                        }
                        else
                        {
                            //筛选条件设置
                            var jobject = new JObject()
                        {
                            { "Field",param.Key },
                            { "Operator", "EQ"},
                            { "Value", param.Value }
                        };
                            // Every other key, including card, becomes an equality filter whose
                            // field name is the lowercased key. For example, ?card=abc adds Field
                            // card, Operator EQ, Value abc.
                            jarray.Add(jobject);
                        }
                    }

                    myJson.Add("Filters", jarray);
                    // The JSON round trip yields FreeSql's DynamicFilterInfo. When only date keys
                    // were supplied, its Filters list is empty.
                    var dyfilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(myJson.ToString());

                    var query = MySqlORM.DB.Select<GiftCards>();

                    // Apply date filter
                    if (searchDate)
                    {
                        // Between is inclusive at both ends, which matches the 23:59:59 end of day
                        // computed above.
                        query = query.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }

                    //搜索过滤器
                    if (dyfilter.Filters.Count > 0)
                    {
                        // Skipped when only date keys were given, so the query carries just the
                        // date range.
                        query.WhereDynamicFilter(dyfilter);
                    }

                    long total;
                    // Total is counted before paging, so it reflects every row matching the
                    // filters and not just the page returned.
                    query.Count(out total);

                    // A perpage of zero or less disables paging and returns every matching row. A
                    // non-numeric page or perpage throws and yields 400.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        query = query.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }

                    // Orders newest rows first by Id. The order is added after Page and before
                    // ToList, where the query finally runs.
                    query.OrderByDescending(c => c.Id);
                    var getAll = query.ToList();

                    // Log local response
                    Logger.Info($"LOCAL GIFT CARD LIST RESPONSE: {getAll.Count} records");


                    // Try to get data from cloud if sync is enabled
                    if (isCloudSyncEnabled && myParam.Keys.All(k => k == "startdate" || k == "enddate" || k == "card"))
                    {
                        try
                        {
                            // The base URL comes from the cloud_base_url app setting, and the
                            // credentials come from the settings row passed to the client.
                            var baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                            var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);

                            // Prepare cloud query parameters
                            var cloudRequestString = myRequest.Url.Query.Remove(0, 1).ToLower();
                            var cloudDict = System.Web.HttpUtility.ParseQueryString(cloudRequestString);
                            // The query is parsed again here, so the cloud branch works from its
                            // own lowercased copy of the parameters.
                            var queryParams = cloudDict.Cast<string>().ToDictionary(k => k, v => cloudDict[v]);

                            // Build cloud parameters
                            var cloudParams = new Dictionary<string, string>();

                            // Handle date parameters for cloud
                            if (queryParams.ContainsKey("startdate"))
                            {
                                // Date strings are forwarded as received, under the cloud's
                                // issuedOn names. The end-of-day widening applied to the local
                                // query is not applied here.
                                cloudParams["issuedOnStartDate"] = queryParams["startdate"];
                            }
                            if (queryParams.ContainsKey("enddate"))
                            {
                                cloudParams["issuedOnEndDate"] = queryParams["enddate"];
                            }

                            // Handle card number search for cloud
                            if (queryParams.ContainsKey("card"))
                            {
                                // Add search filter for card number
                                var filterParam = new JObject()
                                {
                                    { "Field", "CardNumber" },
                                    { "Operator", "EQ" },
                                    { "Value", queryParams["card"] }
                                };
                                var filterArray = new JArray();
                                filterArray.Add(filterParam);
                                var filterObject = new JObject()
                                {
                                    { "Logic", "And" },
                                    { "Filters", filterArray }
                                };
                                // The cloud takes the same Logic and Filters shape as the local
                                // dynamic filter, serialized into a single filter parameter on the
                                // CardNumber field.
                                cloudParams["filter"] = JsonConvert.SerializeObject(filterObject);
                            }

                            // Sorting parameters in the expected format
                            cloudParams["sort"] = "Id";
                            // A fixed descending Id order, matching the local ordering.
                            cloudParams["direction"] = "descending";

                            int page = int.Parse(data["page"]);
                            // The same page and perpage go to the cloud, including a zero or
                            // negative perpage that disabled paging locally.
                            int perPage = int.Parse(data["perpage"]);

                            // Get data from cloud
                            var cloudResponse = await cloudHttpClient.GetCloudListAsync<CloudGiftCardModel>("giftcards", page, perPage, cloudParams);

                            // Log raw cloud response
                            Logger.Info($"CLOUD GIFT CARD RAW RESPONSE: {cloudResponse?.Data?.List?.Count ?? 0} records");

                            // Transform cloud data to match local format
                            if (cloudResponse?.Data?.List != null)
                            {
                                // Map cloud cards to local format first
                                var mappedCards = cloudResponse.Data.List.Select(cloudCard =>
                                {
                                    // The local match is searched only among the current local
                                    // page. A cloud card whose local row sits on another page
                                    // therefore gets Id 0 and Pending status. Matched cards keep
                                    // their local Id, timestamps and Version. Unmatched cards get
                                    // Id 0, the current time and version 1. Balance and the
                                    // remaining fields always come from the cloud.
                                    var localCard = getAll.FirstOrDefault(g => g.Card == cloudCard.CardNumber);
                                    var giftCard = new GiftCards
                                    {
                                        Id = localCard?.Id ?? 0,  // Use 0 for cloud-only cards
                                        Card = cloudCard.CardNumber,
                                        Amount = cloudCard.Balance,
                                        Name = cloudCard.Name,
                                        Phone = cloudCard.PhoneNumber,
                                        Pin = cloudCard.Pin,
                                        Status = (sbyte)cloudCard.Status,
                                        Type = (sbyte)cloudCard.Type,
                                        Expired = cloudCard.ExpiryDate,
                                        CloudId = cloudCard.Id,
                                        SyncStatus = localCard != null ? SyncStatus.Completed : SyncStatus.Pending,
                                        CreatedAt = localCard?.CreatedAt ?? DateTime.Now,
                                        UpdatedAt = localCard?.UpdatedAt ?? DateTime.Now,
                                        Version = localCard?.Version ?? 1
                                    };

                                    return giftCard;
                                }).ToList();

                                // Check if this is a card search and no results found in cloud but found locally
                                var isCardSearch = queryParams.ContainsKey("card");
                                // A card search that the cloud answers with an empty list, but
                                // that matched local rows, returns the local result instead. This
                                // way a card not yet present in the cloud is still found.
                                if (isCardSearch && mappedCards.Count == 0 && getAll.Count > 0)
                                {
                                    Logger.Info($"Card {queryParams["card"]} not found in cloud but exists locally. Using local results.");

                                    var localResult = new ListPageModel();
                                    localResult.List = getAll;
                                    localResult.Count = total;
                                    // Amount is the sum over the whole local table, not just the
                                    // filtered or paged rows.
                                    localResult.Amount = MySqlORM.DB.Select<GiftCards>().Sum(t => t.Amount);

                                    string resultJson = SerializeData(localResult);
                                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                                    GZipResponse(resultJson, myRequest, myResponse);
                                    return;
                                }

                                // Now create the ListPageModel with mapped cards
                                var cloudData = new ListPageModel();
                                cloudData.List = mappedCards;
                                // Count is the cloud's total, while Amount sums only the balances
                                // on the returned cloud page.
                                cloudData.Count = cloudResponse.Data.Total;
                                cloudData.Amount = cloudResponse.Data.List.Sum(t => t.Balance);

                                // Log mapped cloud data
                                Logger.Info($"CLOUD GIFT CARD MAPPED LIST: {mappedCards.Count} records");

                                // Log final formatted cloud data
                                Logger.Info($"CLOUD FORMATTED DATA FOR FRONTEND: {cloudData.Count} records");

                                string cloudJson = SerializeData(cloudData);
                                myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                                GZipResponse(cloudJson, myRequest, myResponse);
                                // Returning here skips the local response. When Data or List is
                                // null, control falls through to the local result instead.
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any cloud failure is logged, and the handler continues with the
                            // local result it has already computed.
                            Logger.Exception(ex);
                            // Continue to local data processing
                            Logger.Error($"Error fetching gift cards from cloud: {ex.Message}. Falling back to local database.");
                        }
                    }

                    // Fallback to local database data
                    var AllData = new ListPageModel();
                    AllData.List = getAll;
                    AllData.Count = total;
                    // As in the card-search case, Amount totals every local gift card regardless
                    // of the filters.
                    AllData.Amount = MySqlORM.DB.Select<GiftCards>().Sum(t => t.Amount);

                    // Log final local formatted data
                    Logger.Info($"LOCAL FORMATTED DATA FOR FRONTEND: {AllData.Count} records");

                    string json = SerializeData(AllData);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Any error that escapes the handler, such as a parse failure, becomes a 400
                    // whose body is the exception message. The other handlers follow the same
                    // pattern.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // GET a single card by numeric local id. With cloud sync on and a CloudId stored on
            // the local row, the cloud copy is returned. Otherwise the local row is read again and
            // returned, and the same happens when the cloud call fails or returns no data.
            Route.Add($"{route}/{{id}}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    // Check if cloud sync is enabled and get local record
                    var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    var isCloudSyncEnabled = cloudSettings != null &&
                                           cloudSettings.CloudSyncEnabled &&
                                           cloudSettings.IsComponentEnabled("giftcard") &&
                                           !string.IsNullOrEmpty(cloudSettings.AccessToken) &&
                                           !string.IsNullOrEmpty(cloudSettings.MerchantId);

                    if (isCloudSyncEnabled)
                    {
                        try
                        {
                            // Get local record to find CloudId
                            var localCard = MySqlORM.DB.Select<GiftCards>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

                            // Rows with no CloudId skip the cloud entirely.
                            if (localCard != null && !string.IsNullOrEmpty(localCard.CloudId))
                            {
                                var baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                                var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);

                                try
                                {
                                    // Get single item from cloud using CloudId
                                    var cloudResponse = await cloudHttpClient.GetCloudItemAsync<CloudGiftCardModel>("giftcards", localCard.CloudId);

                                    // The cloud copy is mapped into the local entity shape, and
                                    // its cloud id is parsed as the returned Id, so the caller
                                    // sees the cloud's id rather than the local one. A cloud id
                                    // that is not an unsigned integer throws into the catch below
                                    // and falls back to local data. Timestamps, Version and
                                    // SyncStatus keep their defaults.
                                    if (cloudResponse != null && cloudResponse.Data != null)
                                    {
                                        // Log raw cloud response
                                        string cloudSingleLog = JsonConvert.SerializeObject(cloudResponse);
                                        Logger.Info($"CLOUD SINGLE GIFT CARD RAW RESPONSE: {cloudSingleLog}");

                                        // Transform to local format using cloud data
                                        var mappedCard = new GiftCards
                                        {
                                            Id = uint.Parse(cloudResponse.Data.Id),  // Use cloud ID as the main ID
                                            Card = cloudResponse.Data.CardNumber,
                                            Amount = cloudResponse.Data.Balance,
                                            Name = cloudResponse.Data.Name,
                                            Phone = cloudResponse.Data.PhoneNumber,
                                            Pin = cloudResponse.Data.Pin,
                                            Status = (sbyte)cloudResponse.Data.Status,
                                            Type = (sbyte)cloudResponse.Data.Type,
                                            Expired = cloudResponse.Data.ExpiryDate,
                                            CloudId = cloudResponse.Data.Id
                                        };

                                        // Log mapped single card
                                        string mappedLog = JsonConvert.SerializeObject(mappedCard);
                                        Logger.Info($"MAPPED SINGLE GIFT CARD: {mappedLog}");

                                        string cloudJson = SerializeData(mappedCard);
                                        myResponse.WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                                        GZipResponse(cloudJson, myRequest, myResponse);
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Handle 404 or other cloud errors
                                    Logger.Exception(ex);
                                    // Covers both errors raised by the cloud call and mapping
                                    // failures. Execution continues to the local lookup.
                                    Logger.Error($"Error fetching gift card {localCard.Id} (CloudID: {localCard.CloudId}) from cloud: {ex.Message}. Falling back to local database.");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Handle exceptions during local record retrieval
                            Logger.Exception(ex);
                        }
                    }

                    // Fallback to local database data
                    var getOne = MySqlORM.DB.Select<GiftCards>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

                    // Log local response
                    string localSingleLog = JsonConvert.SerializeObject(getOne);
                    Logger.Info($"LOCAL SINGLE GIFT CARD RESPONSE: {localSingleLog}");

                    // A missing row serializes as null and is still returned with 200.
                    string json = SerializeData(getOne);
                    myResponse.WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // POST creates a card or tops up an existing one, matched by the card number in the
            // body. The amount must be zero or more, so this route only ever adds to balances. The
            // local write runs in one transaction, and the cloud sync that follows cannot fail the
            // request.
            Route.Add(route, async (myRequest, myResponse, data) =>
            {
                try
                {
                    using var stream = myRequest.InputStream;
                    using var reader = new StreamReader(stream, myRequest.ContentEncoding);
                    var dt = reader.ReadToEnd();

                    // The body is the GiftCards entity itself. An empty body leaves giftCard null,
                    // and invalid JSON throws; both end in 400.
                    var giftCard = JsonConvert.DeserializeObject<GiftCards>(dt);

                    if (giftCard.Amount < 0)
                    {
                        throw new InvalidOperationException("Amount Error!");
                    }

                    var repository = MySqlORM.DB.GetRepository<GiftCards>();
                    // The card number acts as the key here. A match means top-up, and no match
                    // (First gives null) means creation.
                    var cardInfo = repository.Where(c => c.Card == giftCard.Card).First();

                    var myEntity = new GiftCards();
                    decimal cardBalance;

                    GiftCardHistories cardHistory = null;

                    // Check if cloud sync is enabled early to plan duplicate checking
                    var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    var isCloudSyncEnabled = cloudSettings != null &&
                                           cloudSettings.CloudSyncEnabled &&
                                           cloudSettings.IsComponentEnabled("giftcard") &&
                                           !string.IsNullOrEmpty(cloudSettings.AccessToken) &&
                                           !string.IsNullOrEmpty(cloudSettings.MerchantId);

                    // Perform cloud duplicate checking for new creations before starting transaction
                    if (cardInfo == null && isCloudSyncEnabled)
                    {
                        try
                        {
                            var baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                            var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);

                            // Check if the card already exists in the cloud database
                            var filterObject = new JObject()
                            {
                                { "Logic", "And" },
                                { "Filters", new JArray() {
                                    new JObject() {
                                        { "Field", "CardNumber" },
                                        { "Operator", "EQ" },
                                        { "Value", giftCard.Card }
                                    }
                                }}
                            };

                            var queryParams = new Dictionary<string, string>();
                            queryParams["filter"] = JsonConvert.SerializeObject(filterObject);

                            // Query cloud to check for existing card
                            var cloudResponse = await cloudHttpClient.GetCloudListAsync<CloudGiftCardModel>(
                                "giftcards", 1, 1, queryParams);

                            var cloudResponseLog = JsonConvert.SerializeObject(cloudResponse);
                            Logger.Info($"CLOUD GIFT CARD DUPLICATE CHECK RESPONSE: {cloudResponseLog}");

                            if (cloudResponse?.Data?.Total > 0)
                            {
                                throw new InvalidOperationException("Gift card number already exists in cloud database!");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A duplicate in the cloud blocks the creation
                            if (ex.Message.Contains("already exists"))
                            {
                                throw;
                            }

                            // Continue with local creation if cloud check fails, but log it
                            Logger.Exception(ex);
                            Logger.Error($"Error checking cloud for duplicate gift card {giftCard.Card}: {ex.Message}");
                        }
                    }

                    // Generate idempotency key before transaction
                    string createIdempotencyKey;
                    // Create keys use the card number because no local id exists yet; update keys
                    // use the local id.
                    if (cardInfo == null)
                    {
                        createIdempotencyKey = _syncRepository.GenerateIdempotencyKey("GiftCard", giftCard.Card, SyncOperation.Create);
                    }
                    else
                    {
                        createIdempotencyKey = _syncRepository.GenerateIdempotencyKey("GiftCard", cardInfo.Id.ToString(), SyncOperation.Update);
                    }

                    //数据库事务操作
                    MySqlORM.DB.Transaction(() =>
                    {
                        // The card write and its history insert commit or roll back together.
                        // myEntity, cardBalance and cardHistory are assigned through the closure
                        // so the code after the transaction can use them.
                        if (cardInfo == null)
                        {
                            //新建储值卡
                            cardBalance = giftCard.Amount;
                            // The inserted entity is taken from the repository's return value, so
                            // its Id can serve as the history CardId.
                            myEntity = MySqlORM.DB.GetGuidRepository<GiftCards>().Insert(giftCard);

                            // A new card created with a zero amount gets no history row.
                            if (giftCard.Amount > 0)
                            {
                                //插入交易记录
                                cardHistory = new GiftCardHistories()
                                {
                                    Type = giftCard.Type ?? 1,
                                    CardId = myEntity.Id,
                                    Card = giftCard.Card,
                                    Balance = cardBalance,
                                    Amount = giftCard.Amount,
                                    OrderId = 0,
                                    PaymentId = 0
                                };
                                // Save for sync after transaction
                                MySqlORM.DB.GetRepository<GiftCardHistories>().Insert(cardHistory);
                            }
                        }
                        else
                        {
                            //更新储值卡
                            MySqlORM.DB.Update<GiftCards>().Where(g => g.Id == cardInfo.Id).Set(g => g.Amount + giftCard.Amount).Set(g => g.CloudId == cardInfo.CloudId).ExecuteAffrows();

                            // The balance is incremented in SQL and then re-read, so cardBalance
                            // reflects the stored total. For example, a stored 50 plus a posted 20
                            // gives 70: that becomes the history Balance, while its Amount stays
                            // 20. Only Amount and CloudId are written, so other posted fields such
                            // as Name do not change an existing card.
                            myEntity = MySqlORM.DB.Select<GiftCards>().Where(g => g.Id == cardInfo.Id).First();
                            cardBalance = myEntity.Amount;

                            // Because negative amounts were rejected earlier, this is a positive
                            // top-up. A zero top-up writes no history.
                            if (giftCard.Amount != 0)
                            {
                                //插入交易记录
                                cardHistory = new GiftCardHistories()
                                {
                                    Type = giftCard.Type ?? 1,
                                    CardId = cardInfo.Id,
                                    Card = giftCard.Card,
                                    Balance = cardBalance,
                                    Amount = giftCard.Amount,
                                    OrderId = 0,
                                    PaymentId = 0
                                };
                                // Save for sync after transaction
                                MySqlORM.DB.GetRepository<GiftCardHistories>().Insert(cardHistory);
                            }
                        }
                    });

                    // Cloud sync after successful local operation
                    if (isCloudSyncEnabled)
                    {
                        // Cloud sync runs only after the transaction has committed. The whole card
                        // is sent with its current balance, not the delta.
                        try
                        {
                            // Sync gift card to cloud using client
                            var cloudGiftCard = new GiftCardCloudModel
                            {
                                Id = myEntity.Id.ToString(),
                                CardNumber = myEntity.Card,
                                Balance = myEntity.Amount,
                                BalanceLimit = 0,
                                IsReloadable = true,
                                Name = myEntity.Name,
                                PhoneNumber = myEntity.Phone,
                                Pin = myEntity.Pin,
                                Status = myEntity.Status ?? 1,
                                Type = myEntity.Type ?? 1,
                                IsIssued = true,
                                IssueDate = DateTime.Now,
                                ExpiryDate = myEntity.Expired,
                                UpdatedAt = DateTime.Now,
                                MerchantId = cloudSettings.MerchantId,
                                StoreId = cloudSettings.StoreId,
                                CloudId = myEntity.CloudId
                            };

                            // The operation is chosen by whether the card existed before this
                            // request, not by whether it already has a CloudId.
                            var isCreate = cardInfo == null;
                            var syncOperation = isCreate ? SyncOperation.Create : SyncOperation.Update;

                            // The fourth argument is null here; PUT and DELETE pass their
                            // idempotency key in that position.
                            var (success, cloudId) = await cloudClient.SyncAsync(myEntity.Id.ToString(), cloudGiftCard, syncOperation, null);
                            // A successful sync stores the returned cloud id and marks the row
                            // Completed. On failure the row keeps its previous sync state.
                            if (success && !string.IsNullOrEmpty(cloudId))
                            {
                                // Update sync status and CloudId in local database
                                MySqlORM.DB.Update<GiftCards>().Where(g => g.Id == myEntity.Id).Set(g => g.CloudId == cloudId).Set(g => g.SyncStatus == Entity.Sync.SyncStatus.Completed).ExecuteAffrows();

                                // Update the returned entity
                                myEntity.CloudId = cloudId;
                            }

                            // If a transaction record was written locally, sync it too.
                            if (cardHistory != null)
                            {
                                // The history is sent against the card's cloud id when one is
                                // known, otherwise against the local card id.
                                var cloudTransaction = new GiftCardTransactionCloudModel
                                {
                                    Id = cardHistory.Id.ToString(), // Local transaction ID
                                    GiftCardId = myEntity.CloudId ?? myEntity.Id.ToString(), // Use cloud ID if available
                                    TransactionDate = DateTime.Now,
                                    Amount = cardHistory.Amount,
                                    PurchasePrice = cardHistory.Price,
                                    Type = cardHistory.Type ?? 1,
                                    OrderId = cardHistory.OrderId?.ToString(),
                                    PaymentId = cardHistory.PaymentId?.ToString(),
                                    Description = $"Transaction type: {cardHistory.Type}",
                                    MerchantId = cloudSettings.MerchantId,
                                    StoreId = cloudSettings.StoreId,
                                    CloudId = cardHistory.CloudId
                                };

                                // Always a Create, since each history row records one new
                                // transaction.
                                var (tSuccess, tCloudId) = await historyCloudClient.SyncAsync(cardHistory.Id.ToString(), cloudTransaction, SyncOperation.Create, null);
                                if (tSuccess && !string.IsNullOrEmpty(tCloudId))
                                {
                                    // Marks the local history row synced and stores its cloud id.
                                    MySqlORM.DB.Update<GiftCardHistories>().Where(h => h.Id == cardHistory.Id).Set(h => h.CloudId == tCloudId).Set(h => h.SyncStatus == Entity.Sync.SyncStatus.Completed).ExecuteAffrows();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Log error but don't fail the main operation
                            Logger.Exception(ex);
                            // Cloud errors are only logged. The local write stands and the
                            // response is still 200.
                            Logger.Error($"Cloud sync failed for gift card {myEntity.Id}: {ex.Message}");
                        }
                    }

                    Logger.Info($"Gift Card: {JsonConvert.SerializeObject(giftCard)}");
                    // The response is the local entity, with CloudId updated when the card sync
                    // succeeded.
                    string returnData = SerializeData(myEntity);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(returnData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            // PUT records a top-up transaction for the card named by the card number in the body;
            // the id segment is not consulted. The body carries a GiftCard part and a
            // GiftCardHistory part. A card absent locally but present in the cloud gets a
            // cloud-only transaction and no local write.
            Route.Add($"{route}/{{id}}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    using var stream = myRequest.InputStream;
                    using var reader = new StreamReader(stream, myRequest.ContentEncoding);
                    var dt = reader.ReadToEnd();

                    // Log the incoming data for debugging
                    Logger.Info($"Incoming gift card PUT JSON: {dt.Length} characters");

                    GiftCardModel giftCard;

                    // Try to deserialize with custom handling for snowflake ID
                    try
                    {
                        // The normal path maps the body straight onto GiftCardModel with its two
                        // parts.
                        giftCard = JsonConvert.DeserializeObject<GiftCardModel>(dt);
                    }
                    catch (JsonSerializationException ex)
                    {
                        // If the exception is about the ID field being too large
                        if (ex.Message.Contains("System.UInt32") || ex.Message.Contains("uint"))
                        {
                            Logger.Info($"Detected potential snowflake ID, using custom deserialization");

                            // Parse JSON manually with Newtonsoft
                            dynamic jsonObj = JsonConvert.DeserializeObject(dt);

                            // Create the model manually
                            giftCard = new GiftCardModel();
                            giftCard.GiftCard = new GiftCards();

                            // Fields are copied one by one from the dynamic object; anything not
                            // copied keeps the entity default.
                            if (jsonObj.GiftCard != null)
                            {
                                giftCard.GiftCard.Card = jsonObj.GiftCard.Card?.ToString();
                                giftCard.GiftCard.Amount = Convert.ToDecimal(jsonObj.GiftCard.Amount);
                                giftCard.GiftCard.Name = jsonObj.GiftCard.Name?.ToString();
                                giftCard.GiftCard.Phone = jsonObj.GiftCard.Phone?.ToString();
                                giftCard.GiftCard.Pin = jsonObj.GiftCard.Pin?.ToString();
                                if (jsonObj.GiftCard.Type != null)
                                {
                                    giftCard.GiftCard.Type = Convert.ToSByte(jsonObj.GiftCard.Type);
                                }
                                if (jsonObj.GiftCard.Status != null)
                                {
                                    giftCard.GiftCard.Status = Convert.ToSByte(jsonObj.GiftCard.Status);
                                }
                                // The incoming id is kept as CloudId rather than Id, since this
                                // branch handles ids that do not fit the local field.
                                giftCard.GiftCard.CloudId = jsonObj.GiftCard.Id?.ToString();
                            }

                            // Handle gift card history
                            giftCard.GiftCardHistory = new GiftCardHistories();
                            if (jsonObj.GiftCardHistory != null)
                            {
                                giftCard.GiftCardHistory.Card = jsonObj.GiftCardHistory.Card?.ToString();
                                giftCard.GiftCardHistory.Amount = Convert.ToDecimal(jsonObj.GiftCardHistory.Amount);
                                giftCard.GiftCardHistory.Price = Convert.ToDecimal(jsonObj.GiftCardHistory.Price);
                                giftCard.GiftCardHistory.Type = Convert.ToSByte(jsonObj.GiftCardHistory.Type);

                                // Handle IDs separately with UInt32 conversion
                                string cardIdStr = jsonObj.GiftCardHistory.CardId?.ToString();
                                // CardId falls back to 0 when it is missing or not a valid uint,
                                // instead of failing the request.
                                if (uint.TryParse(cardIdStr, out uint cardIdVal))
                                    giftCard.GiftCardHistory.CardId = cardIdVal;
                                else
                                    giftCard.GiftCardHistory.CardId = 0;

                                // Handle OrderId safely
                                if (jsonObj.GiftCardHistory.OrderId != null)
                                {
                                    // OrderId and PaymentId are converted only when present, so
                                    // absent ones stay unset.
                                    giftCard.GiftCardHistory.OrderId = Convert.ToUInt32(jsonObj.GiftCardHistory.OrderId);
                                }

                                // Handle PaymentId safely
                                if (jsonObj.GiftCardHistory.PaymentId != null)
                                {
                                    giftCard.GiftCardHistory.PaymentId = Convert.ToUInt32(jsonObj.GiftCardHistory.PaymentId);
                                }
                            }

                            Logger.Info($"Custom deserialization successful");
                        }
                        else
                        {
                            // If it's a different exception, rethrow it
                            throw;
                        }
                    }

                    // A missing card part or a negative amount is rejected, so PUT also only adds
                    // to balances.
                    if (giftCard.GiftCard == null || giftCard.GiftCard.Amount < 0)
                    {
                        throw new InvalidOperationException("Amount Error!");
                    }

                    // Check if cloud sync is enabled
                    var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    var isCloudSyncEnabled = cloudSettings != null &&
                                           cloudSettings.CloudSyncEnabled &&
                                           cloudSettings.IsComponentEnabled("giftcard") &&
                                           !string.IsNullOrEmpty(cloudSettings.AccessToken) &&
                                           !string.IsNullOrEmpty(cloudSettings.MerchantId);

                    // Initialize required properties
                    GiftCards myEntity = new GiftCards();
                    GiftCardHistories cardHistory = new GiftCardHistories();
                    decimal cardBalance = default;
                    // Holds the cloud card's id, not its number, when the card exists only in the
                    // cloud. A non-null value means no local row will be written below.
                    string cloudCardNumber = null;

                    // Look up the card locally by card number
                    var repository = MySqlORM.DB.GetRepository<GiftCards>();
                    // As in POST, the card number is the lookup key.
                    var cardInfo = repository.Where(c => c.Card == giftCard.GiftCard.Card).First();

                    // If not found locally, check cloud for gift card data
                    if (cardInfo == null && isCloudSyncEnabled)
                    {
                        try
                        {
                            Logger.Info($"Gift card {giftCard.GiftCard.Card} not found in local database, trying cloud...");

                            // Check if the gift card exists in the cloud
                            var baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                            var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);

                            // Create filter to check if card exists
                            var filterObject = new JObject()
                            {
                                { "Logic", "And" },
                                { "Filters", new JArray() {
                                            new JObject() {
                                                { "Field", "CardNumber" },
                                                { "Operator", "EQ" },
                                                { "Value", giftCard.GiftCard.Card }
                                            }
                                        }}
                            };

                            var queryParams = new Dictionary<string, string>();
                            queryParams["filter"] = JsonConvert.SerializeObject(filterObject);

                            // Query cloud to check for existing card
                            var cloudResponse = await cloudHttpClient.GetCloudListAsync<CloudGiftCardModel>(
                                "giftcards", 1, 1, queryParams);

                            // Only the first cloud match is used, since the request asked for one
                            // row.
                            if (cloudResponse?.Data?.List != null && cloudResponse.Data.List.Count > 0)
                            {
                                var cloudCard = cloudResponse.Data.List[0];
                                Logger.Info($"Found gift card in cloud with ID: {cloudCard.Id}");

                                // Found card in cloud - use cloud data
                                cloudCardNumber = cloudCard.Id; // Store cloud card ID

                                // Calculate new balance based on cloud data
                                cardBalance = cloudCard.Balance + giftCard.GiftCard.Amount;

                                // Set up history record
                                cardHistory.Card = giftCard.GiftCard.Card;
                                // The new balance comes from the cloud balance; for example, a
                                // cloud 30 plus 10 gives 40. It is only reported back to the
                                // caller and is never stored locally.
                                cardHistory.Balance = cardBalance;
                                cardHistory.Amount = giftCard.GiftCard.Amount;
                                // GiftCardHistory must be present in the body here and in the
                                // local branch. A null history part throws and returns 400.
                                cardHistory.Price = giftCard.GiftCardHistory.Price;
                                cardHistory.OrderId = giftCard.GiftCardHistory.OrderId;
                                cardHistory.PaymentId = giftCard.GiftCardHistory.PaymentId;
                                cardHistory.Type = giftCard.GiftCardHistory.Type;
                                // A CardId of 0 marks a history that has no local card.
                                cardHistory.CardId = 0; // No local card exists for this history record
                            }
                            else
                            {
                                // Not found in cloud either
                                throw new InvalidOperationException("Card not found in local or cloud database!");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);

                            // A card-not-found error passes through with its own message. Any
                            // other cloud failure is replaced by a generic error, so an
                            // unreachable cloud fails the request here rather than being ignored.
                            if (ex.Message.Contains("Card not found"))
                            {
                                throw;
                            }

                            Logger.Error($"Error checking cloud for gift card {giftCard.GiftCard.Card}: {ex.Message}");
                            throw new InvalidOperationException("Card Error! Not found in local database and failed to check cloud.");
                        }
                    }
                    else if (cardInfo == null)
                    {
                        // Not found locally and cloud sync is disabled
                        throw new InvalidOperationException("Card Error! Not found in local database.");
                    }
                    else
                    {
                        // Found locally - update existing record
                        cardBalance = cardInfo.Amount + giftCard.GiftCard.Amount;

                        // Set up history record
                        cardHistory.Card = giftCard.GiftCard.Card;
                        // Balance is computed first from the row read above. The transaction later
                        // overwrites it with the value re-read after the SQL increment.
                        cardHistory.Balance = cardBalance;
                        cardHistory.Amount = giftCard.GiftCard.Amount;
                        cardHistory.Price = giftCard.GiftCardHistory.Price;
                        cardHistory.OrderId = giftCard.GiftCardHistory.OrderId;
                        cardHistory.PaymentId = giftCard.GiftCardHistory.PaymentId;
                        cardHistory.Type = giftCard.GiftCardHistory.Type;
                        // For local cards, the CardId supplied by the client is kept as given; it
                        // is not taken from the row found by card number.
                        cardHistory.CardId = giftCard.GiftCardHistory.CardId; // Keep original CardId for local records

                        // Use the existing gift card entity with the new balance
                        myEntity = cardInfo;
                        // This precomputed balance is replaced inside the transaction by a fresh
                        // read of the row.
                        myEntity.Amount = cardBalance;
                        myEntity.CloudId = cardInfo.CloudId; // Use the CloudId from the database


                    }

                    // Generate idempotency key before transaction
                    string updateIdempotencyKey;
                    if (cloudCardNumber != null)
                    {
                        // The key uses the cloud card id for cloud-only cards and the local id
                        // otherwise. It is passed to the history sync below.
                        updateIdempotencyKey = _syncRepository.GenerateIdempotencyKey("GiftCard", cloudCardNumber, SyncOperation.Update);
                    }
                    else
                    {
                        updateIdempotencyKey = _syncRepository.GenerateIdempotencyKey("GiftCard", cardInfo.Id.ToString(), SyncOperation.Update);
                    }

                    // Database transaction
                    if (cloudCardNumber == null)  // Only execute local transaction if we have local data
                    {
                        // On the local path, the balance is incremented in SQL, re-read, and the
                        // history inserted with the stored balance, all in one transaction. For
                        // example, stored 50 plus 15 gives 65 in both the card and the history
                        // Balance, even if the row changed since the earlier read.
                        MySqlORM.DB.Transaction(() =>
                        {
                            // Save the gift card
                            MySqlORM.DB.Update<GiftCards>().Where(g => g.Id == cardInfo.Id).Set(g => g.Amount + giftCard.GiftCard.Amount).ExecuteAffrows();
                            myEntity = MySqlORM.DB.Select<GiftCards>().Where(g => g.Id == cardInfo.Id).First();
                            cardBalance = myEntity.Amount;
                            cardHistory.Balance = cardBalance;

                            // Save history record
                            MySqlORM.DB.GetRepository<GiftCardHistories>().Insert(cardHistory);
                        });
                    }

                    // Cloud sync after successful local operation
                    if (isCloudSyncEnabled)
                    {
                        // Only the transaction goes to the cloud; this route does not resend the
                        // card record.
                        try
                        {
                            // Use pre-generated idempotency key for update operation
                            var updateId = updateIdempotencyKey;

                            // Sync the transaction history
                            var historyId = updateId; // Idempotency
                            // Cloud-only transactions get a fresh GUID because no local history id
                            // exists, while local ones reuse the history id held after the insert.
                            // GiftCardId prefers the card's CloudId, then the local id. Type is
                            // always 4 here, and the local Type appears only in Description.
                            var cloudTransaction = new GiftCardTransactionCloudModel
                            {
                                Id = cloudCardNumber != null ? Guid.NewGuid().ToString() : cardHistory.Id.ToString(),
                                GiftCardId = cloudCardNumber != null ? cloudCardNumber : (cardInfo.CloudId ?? cardInfo.Id.ToString()),
                                TransactionDate = DateTime.Now,
                                Amount = cardHistory.Amount,
                                PurchasePrice = cardHistory.Price,
                                Type = 4,
                                OrderId = cardHistory.OrderId?.ToString(),
                                PaymentId = cardHistory.PaymentId?.ToString(),
                                Description = $"Transaction type: {cardHistory.Type}",
                                MerchantId = cloudSettings.MerchantId,
                                StoreId = cloudSettings.StoreId,
                                CloudId = cloudCardNumber != null ? null : cardHistory.CloudId
                            };

                            // For cloud-only cards the id argument is a second, separate GUID, so
                            // it differs from cloudTransaction.Id. The idempotency key from above
                            // is passed last.
                            var (tSuccess, tCloudId) = await historyCloudClient.SyncAsync(
                                cloudCardNumber != null ? Guid.NewGuid().ToString() : cardHistory.Id.ToString(),
                                cloudTransaction, SyncOperation.Create, historyId);

                            // Only a local history row can be marked synced; cloud-only
                            // transactions are just logged.
                            if (tSuccess && !string.IsNullOrEmpty(tCloudId) && cloudCardNumber == null)
                            {
                                // Update local transaction history with cloud ID so it doesn't get re-synced in batch sync
                                MySqlORM.DB.Update<GiftCardHistories>()
                                    .Where(h => h.Id == cardHistory.Id)
                                    .Set(h => h.CloudId == tCloudId)
                                    .Set(h => h.SyncStatus == Entity.Sync.SyncStatus.Completed)
                                    .ExecuteAffrows();

                                Logger.Info($"Successfully synced gift card transaction {cardHistory.Id} to cloud with ID {tCloudId}");
                            }
                            else if (tSuccess && !string.IsNullOrEmpty(tCloudId) && cloudCardNumber != null)
                            {
                                Logger.Info($"Successfully created cloud-only gift card transaction with cloud ID {tCloudId}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Log error but don't fail the main operation
                            Logger.Exception(ex);
                            // As in POST, a cloud failure is only logged and the response stays
                            // 200.
                            Logger.Error($"Cloud sync failed for gift card update: {ex.Message}");
                        }
                    }

                    // Prepare response data
                    if (cloudCardNumber != null)
                    {
                        // For cloud-only cards, create a response with essential data
                        myEntity = new GiftCards
                        {
                            Card = giftCard.GiftCard.Card,
                            Amount = cardBalance,
                            CloudId = cloudCardNumber
                        };
                    }

                    // For cloud-only cards the response is a minimal entity with the card number,
                    // computed balance and cloud id. Local cards return the row re-read in the
                    // transaction.
                    string returnData = SerializeData(myEntity);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(returnData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

            // Add DELETE method for removing gift cards
            Route.Add($"{route}/{{id}}/{{cloudId}}", async (myRequest, myResponse, data) =>
            {
                // DELETE by local id, with an optional cloud id segment. The cloud deletion is
                // attempted first, and only when the local row exists. The local row is then
                // deleted whatever the cloud outcome was. The response body is the number of rows
                // removed, which is 0 when the id matched nothing.
                try
                {
                    using var stream = myRequest.InputStream;
                    using var reader = new StreamReader(stream, myRequest.ContentEncoding);

                    // Create a new GiftCards object with just the ID for the where clause
                    var item = new GiftCards
                    {
                        Id = uint.Parse(data["id"])
                    };

                    // Get the cloud ID for deletion if available
                    GiftCards giftCardToDelete = MySqlORM.DB.Select<GiftCards>().Where(g => g.Id == item.Id).First();

                    // A segment holding the literal text null, or an empty one, falls back to the
                    // CloudId stored on the local row.
                    string cloudCardId = data["cloudId"];
                    if (cloudCardId == "null" || string.IsNullOrEmpty(cloudCardId))
                    {
                        cloudCardId = giftCardToDelete?.CloudId;
                    }

                    // Generate idempotency key before transaction
                    string deleteIdempotencyKey = giftCardToDelete != null
                        ? _syncRepository.GenerateIdempotencyKey("GiftCard", giftCardToDelete.Id.ToString(), SyncOperation.Delete)
                        : null;

                    // Check if cloud sync is enabled
                    var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    var isCloudSyncEnabled = cloudSettings != null &&
                                           cloudSettings.CloudSyncEnabled &&
                                           cloudSettings.IsComponentEnabled("giftcard") &&
                                           !string.IsNullOrEmpty(cloudSettings.AccessToken) &&
                                           !string.IsNullOrEmpty(cloudSettings.MerchantId);

                    // Perform cloud deletion if cloud sync enabled
                    if (isCloudSyncEnabled && giftCardToDelete != null)
                    {
                        // The cloud model carries only identifiers. The Delete sync receives the
                        // idempotency key built from the local id.
                        try
                        {
                            // Idempotency key for delete operation
                            var deleteId = deleteIdempotencyKey;

                            // Delete gift card from cloud using client
                            var cloudGiftCard = new GiftCardCloudModel
                            {
                                Id = giftCardToDelete.Id.ToString(),
                                CardNumber = giftCardToDelete.Card,
                                CloudId = cloudCardId,
                                MerchantId = cloudSettings.MerchantId,
                                StoreId = cloudSettings.StoreId
                            };

                            var (success, cloudId) = await cloudClient.SyncAsync(giftCardToDelete.Id.ToString(), cloudGiftCard, SyncOperation.Delete, deleteId);
                            // A failed cloud delete is not retried here and does not stop the
                            // local delete.
                            if (success)
                            {
                                Logger.Info($"Successfully deleted gift card {giftCardToDelete.Id} from cloud");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Log error but don't fail the main delete operation
                            Logger.Exception(ex);
                            Logger.Error($"Cloud sync failed for gift card deletion {giftCardToDelete.Id}: {ex.Message}");
                        }
                    }

                    // Delete from local database
                    var count = MySqlORM.DB
                        .Delete<GiftCards>()
                        .Where(item)
                        .ExecuteAffrows();

                    // Where(item) filters on the primary key set in item, so only the row with the
                    // parsed id is removed. The serialized affected-row count is the response.
                    string returnData = SerializeData(count);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(returnData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());

            // OPTIONS on the base path answers CORS preflight with a 200 status and headers only,
            // and no body.
            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                myResponse.WithCORS().WithCode(System.Net.HttpStatusCode.OK);
            }, HttpMethods.Method.OPTIONS.ToString());
        }
    }
}
