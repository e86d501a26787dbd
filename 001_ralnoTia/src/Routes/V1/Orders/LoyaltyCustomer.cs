/*
 * Serves HTTP routes for loyalty customers. The customers live in a local MySQL table reached
 * through FreeSql, and when cloud sync is switched on they are merged with, and mirrored to, a
 * cloud loyalty service. The constructor registers five handlers: a paged and filtered list, a
 * single-record read, create (POST), update (PUT) and delete. Each handler reads the one cloud
 * settings row to decide whether the cloud is used; most cloud failures are logged and the handler
 * falls back to local data. Records known only to the cloud carry Optional "CLOUD", and often the
 * marker Id 9999999, which POST and PUT read back to send updates to the cloud instead of
 * inserting local rows. Every answer goes out through GZipResponse with CORS headers, and errors
 * go out as 400 with the exception message.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FreeSql;
using FreeSql.Internal.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Models;
using ralnoTia.Entity.SystemSetting;
using uServe.Utils;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// All the work happens in the constructor, which registers each handler once; the handlers
    /// then run per request. They share only the route path and the three clients below, and keep
    /// every other piece of state in locals.
    /// </summary>
    public class LoyaltyCustomer : BaseRoute
    {
        /// <summary>
        /// Base path for all five handlers. It is resolved once in the constructor before any
        /// Route.Add call builds its path template from it.
        /// </summary>
        private string route;
        /// <summary>
        /// Used only by POST, to create a cloud loyalty account together with its customer when a
        /// freshly inserted local record has no cloud id yet.
        /// </summary>
        private readonly LoyaltyAccountCloudClient _accountCloudClient;
        /// <summary>
        /// Pushes customer creates and updates to the cloud in POST and PUT. Its SyncAsync returns
        /// a success flag and the cloud id, which the handlers then store on the local row.
        /// </summary>
        private readonly LoyaltyCustomerCloudClient _customerCloudClient;
        /// <summary>
        /// Used by POST to build an idempotency key from the entity name, the phone number and the
        /// chosen sync operation.
        /// </summary>
        private readonly SyncRepository _syncRepository;

        /// <summary>
        /// Ensures all string properties are not null to avoid null reference exceptions
        /// </summary>
        private LoyaltyCustomers EnsureNotNull(LoyaltyCustomers customer)
        {
            // Changes the given instance in place and returns the same reference, so callers can
            // pass list items or loaded entities straight through. A null customer comes back as
            // null, untouched. Only the five string fields below are filled; MemberId and CloudId
            // can still be null afterwards.
            if (customer != null)
            {
                if (customer.Phone == null)
                    customer.Phone = string.Empty;
                    
                if (customer.Email == null)
                    customer.Email = string.Empty;
                    
                if (customer.Name == null)
                    customer.Name = string.Empty;
                    
                if (customer.Notes == null)
                    customer.Notes = string.Empty;
                    
                // Optional carries the CLOUD marker on cloud-only records, so only a null is
                // replaced here and an existing marker is kept.
                if (customer.Optional == null)
                    customer.Optional = string.Empty;
            }
            
            return customer;
        }

        /// <summary>
        /// The route path must be resolved first, because every path template below is built from
        /// it. The shared clients are created before any handler can run.
        /// </summary>
        public LoyaltyCustomer()
        {
            route = GetRoutePath(this);
            // Both cloud clients are built once per route instance, each with two null arguments,
            // and are reused by every POST and PUT request.
            _syncRepository = new SyncRepository();
            _accountCloudClient = new LoyaltyAccountCloudClient(null, null);
            _customerCloudClient = new LoyaltyCustomerCloudClient(null, null);

            // GET list handler. The path carries page and perpage, and the query string carries
            // the filters. The reserved keys startdate, enddate, phone and isfuzzysearch get
            // special handling, and every other key becomes an equality filter. The answer is the
            // local page; it can be replaced by a single record from a direct cloud phone lookup,
            // or merged with a page of cloud results.
            Route.Add($"{route}/{{page}}/{{perpage}}/filter?{{query}}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    // Check cloud settings first to determine if we should sync
                    var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    // The cloud is used only when all five conditions hold: a settings row, the
                    // global sync switch, the loyalty component, an access token and a merchant
                    // id. If First() finds no row, cloudSettings is null and every cloud path in
                    // this handler is skipped.
                    bool isCloudSyncEnabled = cloudSettings != null
                        && cloudSettings.CloudSyncEnabled
                        && cloudSettings.IsComponentEnabled("loyalty")
                        && !string.IsNullOrEmpty(cloudSettings.AccessToken)
                        && !string.IsNullOrEmpty(cloudSettings.MerchantId);

                    // Parse query parameters
                    string requestString = myRequest.Url.Query.Remove(0, 1).ToLower();
                    // The whole query is lowercased before parsing, so keys match the reserved
                    // names in any case, and filter values also reach the database in lower case.
                    // Remove(0, 1) drops the leading question mark. A request with no query string
                    // at all throws here, and the outer catch answers it with 400.
                    System.Collections.Specialized.NameValueCollection dict = System.Web.HttpUtility.ParseQueryString(requestString);
                    // Flattens the parsed collection into a dictionary. A key repeated in the
                    // query arrives only once, with its values joined by commas, because that is
                    // what the NameValueCollection indexer returns.
                    Dictionary<string, string> myParam = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    // Set default date range to today if no date parameters provided
                    DateTime startDate = DateTime.Now.Date;
                    // The default window runs from midnight to 23:59:59 of the current day. It
                    // matters only when just one of the date keys is given. For example, startdate
                    // alone searches from that date to the end of today. With no date key,
                    // searchDate stays false and no date condition is added.
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    // Store phone parameter for potential direct cloud lookup
                    string Phone = "";
                    // Set by either date key. It also blocks the cloud list merge further down,
                    // because the cloud query carries no dates.
                    bool searchDate = false;
                    // Switches the phone match from exact equality to prefix-or-suffix matching
                    // locally, and to CONTAINS in the cloud list query.
                    bool isFuzzySearch = false;
                    
                    JObject myJson = new JObject();
                    // Skeleton of a FreeSql DynamicFilterInfo: an And group whose Filters array
                    // gets one EQ entry for each query key that is not reserved.
                    myJson.Add("Logic", "And");

                    JArray jarray = new JArray();
                    foreach (KeyValuePair<string, string> param in myParam)
                    {
                        // Each comparison lowercases both sides even though the query is already
                        // lowercase. A date that DateTime.Parse cannot read throws
                        // FormatException, and the request ends as 400.
                        if (param.Key.ToLower() == "startDate".ToLower())
                        {
                            searchDate = true;
                            startDate = DateTime.Parse(param.Value);
                        }
                        else if (param.Key.ToLower() == "endDate".ToLower())
                        {
                            searchDate = true;
                            // An end value whose time part is exactly midnight is treated as a
                            // whole day and pushed to 23:59:59 of that same date. A value with an
                            // explicit time, such as 18:30, is used as given.
                            if (DateTime.Parse(param.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(param.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(param.Value);
                            }
                        }
                        else if (param.Key.ToLower() == "phone".ToLower())
                        {
                            // The phone is stored here rather than turned into a filter, because
                            // it drives three paths: the local exact or fuzzy match, the direct
                            // cloud lookup, and the phone filter in the cloud list query.
                            Phone = param.Value;
                        }
                        else if (param.Key.ToLower() == "isfuzzysearch".ToLower())
                        {
                            // An empty value keeps the default of false. Any other text must read
                            // as true or false, in any case, or Convert.ToBoolean throws and the
                            // request gets a 400.
                            if (!string.IsNullOrEmpty(param.Value))
                            {
                                isFuzzySearch = Convert.ToBoolean(param.Value);
                            }
                        }
                        else
                        {
                            // Any other key, such as status=1, becomes { Field: status, Operator:
                            // EQ, Value: 1 }. Even one such entry later keeps the cloud list merge
                            // from running, so filtered listings come from local data only.
                            var obj = new JObject
                            {
                                { "Field", param.Key },
                                { "Operator", "EQ" },
                                { "Value", param.Value }
                            };
                            jarray.Add(obj);
                        }
                    }

                    myJson.Add("Filters", jarray);

                    // The filter is round-tripped through JSON so that FreeSql's own
                    // DynamicFilterInfo type parses the Logic and Filters members built above.
                    DynamicFilterInfo dyfilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(myJson.ToString());
                    
                    // Query local database
                    var query = MySqlORM.DB.Select<LoyaltyCustomers>();

                    // Fuzzy matching keeps numbers that start or end with the given digits. For
                    // example, 5551 matches 5551234 and 1235551, but not 1555123, where the digits
                    // sit in the middle.
                    if (isFuzzySearch && !string.IsNullOrEmpty(Phone))
                    {
                        query.Where(c => c.Phone.StartsWith(Phone) || c.Phone.EndsWith(Phone));
                    }

                    // Exact matching is the default. An empty phone adds no phone condition at
                    // all, so every row passes this step.
                    if (!isFuzzySearch && !string.IsNullOrEmpty(Phone))
                    {
                        query.Where(c => c.Phone == Phone);
                    }

                    if (searchDate)
                    {
                        // Between includes both ends, which is why the end of the day is set to
                        // 23:59:59 rather than to the next midnight.
                        query.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }

                    // The dynamic filter is applied only when at least one key that is not
                    // reserved was present; an empty filter group is never passed to FreeSql.
                    if (dyfilter.Filters.Count > 0)
                    {
                        query.WhereDynamicFilter(dyfilter);
                    }

                    long total;
                    // The total is counted before paging, so it covers every matching row and not
                    // just the requested page. Only the purely local answer at the end reports it.
                    query.Count(out total);

                    // A perpage of 0 or less turns paging off and returns every match. Both path
                    // values must be integers, or int.Parse throws and the request gets 400.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        query.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }

                    // Newest first by Id. The ordering belongs to the same select and takes effect
                    // when ToList runs.
                    query.OrderByDescending(c => c.Id);

                    // getAll holds only the current page, so every later match of local rows by
                    // phone sees only the rows on this page.
                    List<LoyaltyCustomers> getAll = query.ToList();
                    
                    Logger.Info($"Local loyalty customer query found {getAll.Count} records");
                    
                    // Direct phone number lookup - always check cloud for exact phone matches
                    if (!string.IsNullOrEmpty(Phone) && !isFuzzySearch && isCloudSyncEnabled)
                    {
                        try
                        {
                            // Direct lookup by phone number to ensure we don't miss recently created customers
                            Logger.Info($"Attempting direct phone lookup for: {Phone}");
                            
                            // Get base URL
                            string baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                            // The base address comes from the cloud_base_url app setting, and the
                            // client is built per request from the settings row read above.
                            var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);
                            
                            // Try using the single customer API with phone parameter
                            var cloudPhoneResponse = await cloudHttpClient.GetAsync<dynamic>($"loyalty/customer/phone/{Phone}");
                            
                            if (cloudPhoneResponse == null)
                            {
                                Logger.Info($"No response from phone lookup for: {Phone}");
                                // The throw exists only to reach the catch at the end of this
                                // block, which logs it and lets the request go on to the standard
                                // paths.
                                throw new InvalidOperationException($"No response from phone lookup for: {Phone}");
                            }
                            
                            Logger.Info($"Phone lookup response: {Newtonsoft.Json.JsonConvert.SerializeObject(cloudPhoneResponse)}");
                            
                            try
                            {
                                // Read the first customer of the Data array directly from the response
                                dynamic customerObj = cloudPhoneResponse.Data[0];
                                
                                if (customerObj != null)
                                {
                                    // Each dynamic member is converted to the model property's
                                    // type at run time. A value that cannot convert throws and
                                    // also leads to the fallback.
                                    var customerData = new CloudLoyaltyCustomerModel
                                    {
                                        Id = customerObj.id,
                                        MerchantId = customerObj.merchantId,
                                        FirstName = customerObj.firstName,
                                        LastName = customerObj.lastName,
                                        Email = customerObj.email,
                                        Phone = customerObj.phone,
                                        BirthDate = customerObj.birthDate,
                                        ExternalId = customerObj.externalId,
                                        PointsBalance = customerObj.pointsBalance,
                                        Status = customerObj.status,
                                        LifetimePoints = customerObj.lifetimePoints,
                                        JoinDate = customerObj.joinDate,
                                        LastActivityDate = customerObj.lastActivityDate,
                                        Notes = customerObj.notes
                                    };
                                    
                                    Logger.Info($"Found customer in cloud by phone lookup: ID={customerData.Id}, Phone={customerData.Phone}, Points={customerData.PointsBalance}");
                                    Logger.Info($"Customer details: Name={customerData.FirstName} {customerData.LastName}, Status={customerData.Status}, MerchantId={customerData.MerchantId}");
                                    
                                    // Look for a local customer with the same phone
                                    var localCustomer = getAll.FirstOrDefault(c => c.Phone == customerData.Phone);
                                    
                                    var combinedData = new ListPageModel();
                                    var customerList = new List<LoyaltyCustomers>();
                                    
                                    if (localCustomer != null)
                                    {
                                        // Take over the cloud values on the local customer
                                        localCustomer.CloudId = customerData.Id;
                                        localCustomer.Points = customerData.PointsBalance;
                                        localCustomer.SalesPoints = customerData.LifetimePoints;
                                        // These assignments change the loaded entity in memory
                                        // only; nothing here writes them back to the database. The
                                        // cloud status is narrowed to sbyte for the local Status
                                        // field.
                                        localCustomer.Status = (sbyte)customerData.Status;
                                        customerList.Add(EnsureNotNull(localCustomer));
                                    }
                                    else
                                    {
                                        // Build a display-only customer from the cloud values
                                        var cloudCustomer = new LoyaltyCustomers
                                        {
                                            CloudId = customerData.Id,
                                            MemberId = customerData.ExternalId ?? string.Empty,
                                            Name = ((customerData.FirstName ?? string.Empty) + " " + (customerData.LastName ?? string.Empty)).Trim(),
                                            Phone = customerData.Phone ?? string.Empty,
                                            Email = customerData.Email ?? string.Empty,
                                            Birthday = customerData.BirthDate,
                                            Points = customerData.PointsBalance,
                                            SalesPoints = customerData.LifetimePoints,
                                            Status = (sbyte)customerData.Status,
                                            CreatedAt = customerData.JoinDate ?? DateTime.Now,
                                            UpdatedAt = customerData.LastActivityDate ?? DateTime.Now,
                                            Notes = customerData.Notes ?? string.Empty,
                                            Optional = "CLOUD" // Cloud-only record
                                        };
                                        
                                        // Marker ID for cloud-only records
                                        cloudCustomer.Id = 9999999;
                                        
                                        // 9999999 is the Id that the PUT handler recognises, so
                                        // that an update goes to the cloud without touching a
                                        // local row. Together with Optional CLOUD, it tells
                                        // clients the record has no local copy.
                                        customerList.Add(EnsureNotNull(cloudCustomer));
                                    }
                                    
                                    combinedData.List = customerList;
                                    // Count is the number of returned records, always one on this
                                    // path, not a database total.
                                    combinedData.Count = customerList.Count;
                                    
                                    string phoneSearchJson = SerializeData(combinedData);
                                    myResponse.WithContentType("application/json");
                                    myResponse.WithCORS();
                                    myResponse.WithCode(HttpStatusCode.OK);
                                    // The answer is sent through the same gzip helper as the local
                                    // path, and the return keeps any later step from writing a
                                    // second body.
                                    GZipResponse(phoneSearchJson, myRequest, myResponse);
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached when the dynamic read failed. The same response is
                                // serialised back to JSON and searched for its array by name
                                // instead.
                                Logger.Exception(ex);
                                Logger.Error($"Error processing customer data using direct access: {ex.Message}");
                                
                                // The response appears to be an object with Data array rather than a composed object
                                try 
                                {
                                    // Parse the response as JSON
                                    dynamic responseObj = JObject.Parse(
                                        Newtonsoft.Json.JsonConvert.SerializeObject(cloudPhoneResponse));
                                    
                                    // Check for Data array at root level
                                    var dataArray = responseObj["Data"] as JArray;
                                    
                                    // Alternative if structure is different
                                    if (dataArray == null)
                                    {
                                        // Falls back to a lower-case data member when the response
                                        // has no Data array.
                                        dataArray = responseObj["data"] as JArray;
                                    }
                                    
                                    // A missing or empty array skips everything below and ends at
                                    // the no-customer log after this catch.
                                    if (dataArray != null && dataArray.Count > 0)
                                    {
                                        Logger.Info($"Fallback method found {dataArray.Count} items in data array");
                                        
                                        // Get first customer
                                        var customerData = dataArray[0].ToObject<CloudLoyaltyCustomerModel>();
                                        
                                        if (customerData != null)
                                        {
                                            Logger.Info($"Fallback: Found customer in cloud by phone lookup: ID={customerData.Id}, Phone={customerData.Phone}");
                                            
                                            // Find local customer by phone
                                            var localCustomer = getAll.FirstOrDefault(c => c.Phone == customerData.Phone);
                                            
                                            // Map cloud data to local model
                                            var combinedData = new ListPageModel();
                                            var customerList = new List<LoyaltyCustomers>();
                                            
                                            if (localCustomer != null)
                                            {
                                                // Update local customer with cloud data
                                                localCustomer.CloudId = customerData.Id;
                                                localCustomer.Points = customerData.PointsBalance;
                                                localCustomer.SalesPoints = customerData.LifetimePoints;
                                                localCustomer.Status = (sbyte)customerData.Status;
                                                // Same merge rule as the direct path: the local
                                                // entity is updated in memory only and returned as
                                                // the only record.
                                                customerList.Add(EnsureNotNull(localCustomer));
                                            }
                                            else
                                            {
                                                // Create a new local customer instance from cloud data for display
                                                var cloudCustomer = new LoyaltyCustomers 
                                                {
                                                    CloudId = customerData.Id,
                                                    MemberId = customerData.ExternalId ?? string.Empty,
                                                    Name = ((customerData.FirstName ?? string.Empty) + " " + (customerData.LastName ?? string.Empty)).Trim(),
                                                    Phone = customerData.Phone ?? string.Empty,
                                                    Email = customerData.Email ?? string.Empty,
                                                    Birthday = customerData.BirthDate,
                                                    Points = customerData.PointsBalance,
                                                    SalesPoints = customerData.LifetimePoints,
                                                    Status = (sbyte)customerData.Status,
                                                    CreatedAt = customerData.JoinDate ?? DateTime.Now,
                                                    UpdatedAt = customerData.LastActivityDate ?? DateTime.Now,
                                                    Notes = customerData.Notes ?? string.Empty,
                                                    Optional = "CLOUD" // Mark as cloud-only record
                                                };
                                                
                                                // Use a consistent ID that won't conflict with local IDs
                                                cloudCustomer.Id = 9999999; // Special value to identify cloud-only records
                                                
                                                // The cloud-only record again gets the fixed marker
                                                // Id, so repeated phone lookups return the same Id
                                                // whatever the cloud id is.
                                                customerList.Add(EnsureNotNull(cloudCustomer));
                                            }
                                            
                                            combinedData.List = customerList;
                                            combinedData.Count = customerList.Count;
                                            
                                            // Serialize and return the data
                                            string phoneSearchJson = SerializeData(combinedData);
                                            myResponse.WithContentType("application/json");
                                            myResponse.WithCORS();
                                            myResponse.WithCode(HttpStatusCode.OK);
                                            GZipResponse(phoneSearchJson, myRequest, myResponse);
                                            // With the answer sent, the return keeps the cloud
                                            // list block and the local answer from running.
                                            return; // Exit early
                                        }
                                    }
                                }
                                catch (Exception fallbackEx) 
                                {
                                    // A failure in the fallback is only logged as well; the
                                    // request then continues to the cloud list block.
                                    Logger.Exception(fallbackEx);
                                    Logger.Error($"Fallback method also failed: {fallbackEx.Message}");
                                }
                            }
                            
                            // If we reach here, no customer was found with the phone number
                            Logger.Info($"No customer data found in phone lookup for: {Phone}");
                        }
                        catch (Exception ex)
                        {
                            // Catches the explicit no-response throw and any client error. Control
                            // continues to the cloud list block, which queries the same phone
                            // again when no date range or other filter was given.
                            Logger.Exception(ex);
                            Logger.Error($"Error in direct phone lookup: {ex.Message}. Falling back to standard filter.");
                            // Continue with standard filter approach
                        }
                    }

                    // Cloud sync logic (skip if we already handled direct phone lookup). The cloud
                    // query only carries the phone, so other filters are answered from local data.
                    if (isCloudSyncEnabled && !searchDate && dyfilter.Filters.Count == 0)
                    {
                        // Runs for plain listings and for phone searches, including an exact phone
                        // search whose direct lookup found nothing or failed. Any exception inside
                        // leaves the request to the local answer.
                        try
                        {
                            // Get base URL
                            string baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                            // A separate client is built here because the direct lookup's client
                            // is scoped to its own block.
                            var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);
                            
                            // Build query parameters for cloud API
                            var cloudParams = new Dictionary<string, string>();
                            
                            // Without a phone, the cloud query has no filter and returns the
                            // merchant's customers page by page.
                            if (!string.IsNullOrEmpty(Phone))
                            {
                                // Treat phone as primary search criteria for cloud
                                if (isFuzzySearch)
                                {
                                    // For fuzzy search, search the phone field for partial matches
                                    cloudParams["filter"] = Newtonsoft.Json.JsonConvert.SerializeObject(new 
                                    {
                                        Logic = "Or",
                                        Filters = new[]
                                        {
                                            new { Field = "Phone", Operator = "CONTAINS", Value = Phone }
                                        }
                                    });
                                }
                                else
                                {
                                    // For exact phone search
                                    cloudParams["filter"] = Newtonsoft.Json.JsonConvert.SerializeObject(new 
                                    {
                                        Logic = "And",
                                        Filters = new[]
                                        {
                                            new { Field = "Phone", Operator = "EQ", Value = Phone }
                                        }
                                    });
                                }
                            }
                            
                            // Add merchant ID filter for data isolation
                            cloudParams["merchantId"] = cloudSettings.MerchantId;
                            
                            // Calculate pagination
                            int page = int.Parse(data["page"]);
                            // The local page numbers go to the cloud unchanged. For example, page
                            // 2 with perpage 20 asks the service for its own second page of 20,
                            // while getAll holds the second local page. A perpage of 0 is passed
                            // through as is.
                            int perPage = int.Parse(data["perpage"]);
                            
                            // Add sort parameters for newest first
                        cloudParams["sort"] = "Id";
                        // Newest first by Id in the cloud as well, mirroring the local descending
                        // order.
                        cloudParams["direction"] = "descending";
                        
                        // Get customers from cloud API with pagination
                        var cloudResponse = await cloudHttpClient.GetCloudListAsync<CloudLoyaltyCustomerModel>("loyalty/customer", page, perPage, cloudParams);
                            
                            // Only a non-empty cloud page takes over the response. An empty or
                            // null result falls through to the local answer below, which uses the
                            // local total.
                            if (cloudResponse?.Data?.List != null && cloudResponse.Data.List.Count > 0)
                            {
                                Logger.Info($"Cloud loyalty customer query found {cloudResponse.Data.List.Count} records");
                                
                                // Combine cloud response data
                                var combinedData = new ListPageModel();
                                
                                // Map cloud data to local model
                                var mappedCloudCustomers = cloudResponse.Data.List.Select(customer => {
                                    // Try to find matching local customer by phone number
                                    var matchingLocalCustomer = getAll.FirstOrDefault(c => c.Phone == customer.Phone);
                                    
                                    // Create a new mapping or use existing local customer for better integration
                                    var mappedCustomer = new LoyaltyCustomers();
                                    
                                    // A local row with the same phone is reused by reference. Its
                                    // cloud id, points and status are overwritten in memory, and
                                    // the phone set below then keeps it from also appearing as a
                                    // local-only row.
                                    if (matchingLocalCustomer != null)
                                    {
                                        // If we have a matching local customer, copy it and update cloud ID
                                        mappedCustomer = matchingLocalCustomer;
                                        mappedCustomer.CloudId = customer.Id;
                                        
                                        // Update points from cloud
                                        mappedCustomer.Points = customer.PointsBalance;
                                        mappedCustomer.SalesPoints = customer.LifetimePoints;
                                        mappedCustomer.Status = (sbyte)customer.Status;
                                    }
                                    else
                                    {
                                        // Create a brand new local customer entry from cloud data
                                        mappedCustomer.CloudId = customer.Id;
                                        // Unlike the direct lookup, ExternalId and Notes are
                                        // copied here without empty-string defaults, so they can
                                        // be null in the response.
                                        mappedCustomer.MemberId = customer.ExternalId;
                                        // Null name parts concatenate as empty strings, so a
                                        // missing last name leaves just the first name after Trim,
                                        // and two missing parts give an empty name.
                                        mappedCustomer.Name = (customer.FirstName + " " + customer.LastName).Trim();
                                        mappedCustomer.Phone = customer.Phone ?? string.Empty;
                                        mappedCustomer.Email = customer.Email ?? string.Empty;
                                        mappedCustomer.Birthday = customer.BirthDate;
                                        mappedCustomer.Points = customer.PointsBalance;
                                        mappedCustomer.SalesPoints = customer.LifetimePoints;
                                        mappedCustomer.Status = (sbyte)customer.Status;
                                        mappedCustomer.CreatedAt = customer.JoinDate ?? DateTime.Now;
                                        mappedCustomer.UpdatedAt = customer.LastActivityDate ?? DateTime.Now;
                                        mappedCustomer.Notes = customer.Notes;
                                        mappedCustomer.Optional = "CLOUD";
                                        
                                        // Derive the Id from the cloud ID when possible
                                        if (!string.IsNullOrEmpty(customer.Id))
                                        {
                                            try {
                                                if (uint.TryParse(customer.Id, out uint parsedId)) {
                                                    // A numeric cloud id becomes the display Id; for
                                                    // example, cloud id 4821 shows as Id 4821. A
                                                    // non-numeric cloud id gets the marker 9999999, and
                                                    // an empty cloud id leaves the Id at its default.
                                                    mappedCustomer.Id = parsedId;
                                                } else {
                                                    // If we can't parse as uint, use the cloud-only marker ID
                                                    mappedCustomer.Id = 9999999; // Special ID for cloud-only records
                                                }
                                            } catch (Exception ex) {
                                                Logger.Error($"Error setting Id from CloudId: {ex.Message}");
                                            }
                                        }
                                    }
                                    
                                    // Ensure non-null
                                    if (mappedCustomer.Phone == null) mappedCustomer.Phone = string.Empty;
                                    if (mappedCustomer.Email == null) mappedCustomer.Email = string.Empty;
                                    // Only these three fields are filled for rows built from the
                                    // cloud; Notes and MemberId keep whatever the cloud sent,
                                    // including null.
                                    if (mappedCustomer.Name == null) mappedCustomer.Name = string.Empty;
                                    
                                    return mappedCustomer;
                                }).ToList();
                                
                                // Get phone numbers from cloud results for deduplication
                                var phoneNumbers = new HashSet<string>(mappedCloudCustomers.Select(c => c.Phone));
                                
                                // Get local-only customers (those not present in cloud results)
                                var localOnlyCustomers = getAll.Where(c => !phoneNumbers.Contains(c.Phone)).ToList();
                                
                                // Ensure all local customers have non-null properties
                                localOnlyCustomers = localOnlyCustomers.Select(c => EnsureNotNull(c)).ToList();
                                
                                // Combine both lists with cloud results first
                                var combinedList = mappedCloudCustomers.Concat(localOnlyCustomers).ToList();
                                
                                // Cloud rows come first in the response, followed by the local
                                // rows that no cloud row on this page covers.
                                combinedData.List = combinedList;
                                // Count adds the cloud total to the local-only rows of this page.
                                // Example: the cloud reports a total of 120 and returns 20 rows,
                                // and the local page has 20 rows of which 5 share a phone with
                                // cloud rows. The list then has 20 + 15 = 35 records, and Count is
                                // 120 + 15 = 135.
                                combinedData.Count = cloudResponse.Data.Total + localOnlyCustomers.Count;
                                
                                string localJson = SerializeData(combinedData);
                                myResponse.WithContentType("application/json");
                                myResponse.WithCORS();
                                myResponse.WithCode(HttpStatusCode.OK);
                                GZipResponse(localJson, myRequest, myResponse);
                                // Returning here keeps the local answer below from writing a
                                // second body.
                                return; // Exit early since we've handled the response
                            }
                            
                            // If cloud query returned empty list or null, continue with local data
                        }
                        catch (Exception ex)
                        {
                            // Any cloud error is logged, and the request is answered from local
                            // data.
                            Logger.Exception(ex);
                            Logger.Error($"Error fetching loyalty customers from cloud: {ex.Message}. Falling back to local database.");
                            // Fall through to local data processing
                        }
                    }

                    // If not syncing with cloud or cloud query failed, use local data
                    ListPageModel localData = new ListPageModel();
                    // The local answer: the current page with null strings filled, and the total
                    // counted before paging. It is reached when the cloud is off, a date range or
                    // filter key was given, or the cloud gave nothing.
                    localData.List = getAll.Select(c => EnsureNotNull(c)).ToList(); // Ensure no nulls
                    localData.Count = total;

                    string json = SerializeData(localData);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Any exception in the handler, such as a bad date, a non-numeric page or a
                    // malformed boolean, ends as 400 with the exception message as the body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
                return;
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // GET by id handler. The path segment is either a local numeric Id or a cloud id
            // string. The handler finds a local row, optionally refreshes it from the cloud, and
            // returns one customer or 404.
            Route.Add($"{route}/{{id}}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    // Get full details of a customer, try cloud data if available
                    uint customerId;
                    bool isCloudId = false;
                    string cloudIdStr = null;

                    // Anything that is not an unsigned integer, including a negative number, is
                    // treated as a cloud id.
                    if (!uint.TryParse(data["id"], out customerId))
                    {
                        // This might be a cloud ID string that wasn't originally a numeric ID
                        isCloudId = true;
                        cloudIdStr = data["id"];
                        Logger.Info($"Non-numeric ID provided: {cloudIdStr}, treating as cloud ID");
                    }
                    else
                    {
                        Logger.Info($"Numeric ID provided: {customerId}, treating as local ID");
                    }

                    // Check cloud settings
                    var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                    // The same five-part cloud test as the list handler; a missing settings row
                    // leaves the cloud out.
                    bool isCloudSyncEnabled = cloudSettings != null
                        && cloudSettings.CloudSyncEnabled
                        && cloudSettings.IsComponentEnabled("loyalty")
                        && !string.IsNullOrEmpty(cloudSettings.AccessToken)
                        && !string.IsNullOrEmpty(cloudSettings.MerchantId);

                    // Try to find by local ID first
                    LoyaltyCustomers localCustomer = null;
                    
                    // Numeric ids are always looked up locally. Cloud ids are looked up by CloudId
                    // only when cloud sync is on, so with sync off a cloud id always ends in 404.
                    if (!isCloudId) {
                        // Try to find by numeric ID
                        localCustomer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == customerId).ToOne();
                        Logger.Info($"Local customer lookup for ID {customerId}: {(localCustomer != null ? "Found" : "Not found")}");
                    } else if (isCloudSyncEnabled) {
                        // Try to find by cloud ID
                        localCustomer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.CloudId == cloudIdStr).ToOne();
                        if (localCustomer != null) {
                            Logger.Info($"Found local customer with matching cloud ID: {cloudIdStr}");
                        }
                    }

                    // If cloud sync is enabled and we should check the cloud
                    if (isCloudSyncEnabled && (localCustomer?.CloudId != null || isCloudId || (localCustomer == null && !isCloudId)))
                    {
                        // The cloud is asked when the local row has a cloud id, when the path held
                        // a cloud id, or when a numeric id was not found locally. A local row
                        // without a cloud id is answered from the database alone.
                        try
                        {
                            // Get base URL
                            string baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                            var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);
                            
                            // Use cloud ID if we have it (either from local record or the URL)
                            string cloudId = localCustomer?.CloudId ?? (isCloudId ? cloudIdStr : customerId.ToString());
                            
                            // An empty CloudId on the local row gets through the ?? chain
                            // unchanged and skips the call, leaving the local row to be returned
                            // below.
                            if (!string.IsNullOrEmpty(cloudId))
                            {
                                Logger.Info($"Fetching customer from cloud using cloud ID: {cloudId}");
                                var cloudResponse = await cloudHttpClient.GetCloudItemAsync<CloudLoyaltyCustomerModel>("loyalty/customer", cloudId);
                                
                                // A null answer or null Data leaves the local row, if any, to the
                                // plain answer after this block.
                                if (cloudResponse?.Data != null)
                                {
                                    // If we have a local customer, update it with cloud data
                                    if (localCustomer != null)
                                    {
                                        // Update local customer with cloud data
                                        localCustomer.Points = cloudResponse.Data.PointsBalance;
                                        localCustomer.SalesPoints = cloudResponse.Data.LifetimePoints;
                                        localCustomer.Status = (sbyte)cloudResponse.Data.Status;
                                        // The cloud's points, lifetime points, status and id
                                        // replace the local values in this response only; nothing
                                        // here saves them to the database.
                                        localCustomer.CloudId = cloudResponse.Data.Id;
                                        
                                        // Update name if available from cloud
                                        if (!string.IsNullOrEmpty(cloudResponse.Data.FirstName) || !string.IsNullOrEmpty(cloudResponse.Data.LastName))
                                        {
                                            // The name is replaced only when the cloud has at
                                            // least one name part. The phone is never taken from
                                            // the cloud on this path.
                                            localCustomer.Name = (cloudResponse.Data.FirstName + " " + cloudResponse.Data.LastName).Trim();
                                        }
                                        
                                        // Update email if available
                                        if (!string.IsNullOrEmpty(cloudResponse.Data.Email))
                                        {
                                            localCustomer.Email = cloudResponse.Data.Email;
                                        }
                                        
                                        // Update notes if available
                                        if (!string.IsNullOrEmpty(cloudResponse.Data.Notes))
                                        {
                                            localCustomer.Notes = cloudResponse.Data.Notes;
                                        }
                                        
                                        // EnsureNotNull fills any remaining null strings before
                                        // the refreshed entity is serialised.
                                        var json = SerializeData(EnsureNotNull(localCustomer));
                                        myResponse.WithCORS();
                                        myResponse.WithCode(HttpStatusCode.OK);
                                        GZipResponse(json, myRequest, myResponse);
                                        return;
                                    }
                                    else
                                    {
                                        // Create a new local customer instance from cloud data
                                        var cloudCustomer = new LoyaltyCustomers
                                        {
                                            CloudId = cloudResponse.Data.Id,
                                            MemberId = cloudResponse.Data.ExternalId ?? string.Empty,
                                            Name = ((cloudResponse.Data.FirstName ?? string.Empty) + " " + (cloudResponse.Data.LastName ?? string.Empty)).Trim(),
                                            Phone = cloudResponse.Data.Phone ?? string.Empty,
                                            Email = cloudResponse.Data.Email ?? string.Empty,
                                            Birthday = cloudResponse.Data.BirthDate,
                                            Points = cloudResponse.Data.PointsBalance,
                                            SalesPoints = cloudResponse.Data.LifetimePoints,
                                            Status = (sbyte)cloudResponse.Data.Status,
                                            CreatedAt = cloudResponse.Data.JoinDate ?? DateTime.Now,
                                            UpdatedAt = cloudResponse.Data.LastActivityDate ?? DateTime.Now,
                                            Notes = cloudResponse.Data.Notes ?? string.Empty,
                                            Optional = "CLOUD" // Mark as cloud-only record
                                        };
                                        
                                        // Derive the Id from the cloud ID when possible
                                        if (!string.IsNullOrEmpty(cloudResponse.Data.Id))
                                        {
                                            try {
                                                if (uint.TryParse(cloudResponse.Data.Id, out uint parsedId)) {
                                                    // The display Id follows the numeric cloud id when
                                                    // possible and uses the marker 9999999 otherwise,
                                                    // the same rule as in the list handler.
                                                    cloudCustomer.Id = parsedId;
                                                } else {
                                                    // If we can't parse as uint, use the cloud-only marker ID
                                                    cloudCustomer.Id = 9999999; // Special ID for cloud-only records
                                                }
                                            } catch (Exception ex) {
                                                Logger.Error($"Error setting Id from CloudId: {ex.Message}");
                                            }
                                        }
                                        
                                        // A cloud-only record is returned without creating any
                                        // local row.
                                        var json = SerializeData(EnsureNotNull(cloudCustomer));
                                        myResponse.WithCORS();
                                        myResponse.WithCode(HttpStatusCode.OK);
                                        GZipResponse(json, myRequest, myResponse);
                                        return;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A cloud failure falls back to whatever the local lookup found, which
                            // may be nothing and so end in 404.
                            Logger.Exception(ex);
                            Logger.Error($"Error fetching customer from cloud: {ex.Message}, falling back to local database");
                            // Fall through to local data
                        }
                    }

                    // If we have a local customer but didn't update from cloud
                    if (localCustomer != null)
                    {
                        // Reached when cloud sync is off, the local row has no cloud id, or the
                        // cloud call returned nothing or failed.
                        var json = SerializeData(EnsureNotNull(localCustomer));
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                    else
                    {
                        // No customer found in local database
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.NotFound);
                        // The 404 body is a plain text message rather than a serialised object.
                        GZipResponse("Customer not found", myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // Other errors, such as a failing database query, answer 400 with the
                    // exception message.
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
                return;
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // Process POST (new record) request but with check for cloud update
            Route.Add($"{route}", async (myRequest, myResponse, data) =>
            {
                // POST handler. It creates a local customer and pushes it to the cloud. Records
                // marked cloud-only are instead matched to a local row by cloud id, or, when no
                // such row exists, sent to the cloud without a local insert. With sync on, phone
                // numbers are checked for duplicates locally and in the cloud before anything is
                // written.
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        // The body is read in the request's declared encoding, and both the stream
                        // and the reader are disposed when the handler finishes.
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            Logger.Info("POST loyalty customer request: " + stringJSON);
                            
                            // An empty body deserialises to null, which fails on the log line
                            // below, and a non-JSON body throws here; either way the request ends
                            // as 400.
                            var items = JsonConvert.DeserializeObject<LoyaltyCustomers>(stringJSON);
                            Logger.Info($"Processing customer - ID: {items.Id}, Phone: {items.Phone}, CloudId: {items.CloudId}");
                            
                            // Ensure phone number has a non-null value
                            if (items.Phone == null)
                                items.Phone = string.Empty;
                            
                            // Check cloud settings
                            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                            // The same five-part cloud test as the GET handlers, evaluated once
                            // and reused by each later step.
                            bool isCloudSyncEnabled = cloudSettings != null
                                && cloudSettings.CloudSyncEnabled
                                && cloudSettings.IsComponentEnabled("loyalty")
                                && !string.IsNullOrEmpty(cloudSettings.AccessToken)
                                && !string.IsNullOrEmpty(cloudSettings.MerchantId);
                            
                            // Check if this is a cloud-only record
                            bool isCloudOnly = items.Optional == "CLOUD" && !string.IsNullOrEmpty(items.CloudId);
                            
                            // myEntity is set as soon as a local write has happened. Later steps
                            // test it so they skip the duplicate check and the insert for a
                            // customer that is already stored.
                            LoyaltyCustomers myEntity = null;
                            
                            // Handle cloud-only records by updating the cloud rather than creating new local record
                            if (isCloudOnly)
                            {
                                // CRITICAL ISSUE WITH FRONTEND: This will be processed as a PUT but used with POST
                                // This is a clear sign of a frontend implementation issue
                                Logger.Info($"Processing cloud-only record with CloudId: {items.CloudId}");
                                Logger.Info($"FRONTEND ISSUE DETECTED: POST being used to update a cloud-only record. This should be a PUT!");
                                
                                // NEW VALIDATION: STRICT PHONE NUMBER CHANGE CHECK
                                // Always check if this cloud record is attempting to change its phone number
                                if (!string.IsNullOrEmpty(items.Phone) && isCloudSyncEnabled)
                                {
                                    // The phone-change check needs a non-empty phone and cloud
                                    // sync. It compares the posted phone with the phone the cloud
                                    // stores under the posted cloud id.
                                    try 
                                    {
                                        // Get the current phone number from cloud for this customer
                                        string baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                                        var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);
                                        
                                        try 
                                        {
                                            // Get the original record to compare phone numbers
                                            var cloudResponse = await cloudHttpClient.GetCloudItemAsync<CloudLoyaltyCustomerModel>("loyalty/customer", items.CloudId);
                                            
                                            if (cloudResponse?.Data != null)
                                            {
                                                string originalPhone = cloudResponse.Data.Phone ?? string.Empty;
                                                string newPhone = items.Phone ?? string.Empty;
                                                
                                                // If phone number is changing, make sure it is not taken by another customer
                                                if (originalPhone != newPhone)
                                                {
                                                    Logger.Info($"PHONE NUMBER CHANGE DETECTED for cloud record: {originalPhone} -> {newPhone}");
                                                    
                                                    // Only check for duplicates if we're actually changing TO a new phone number
                                                    if (!string.IsNullOrEmpty(newPhone) && newPhone != originalPhone)
                                                    {
                                                        // Update the cloud API call to check for duplicate phone in cloud
                                                        var cloudParams = new Dictionary<string, string>();
                                                        // Asks for at most one cloud customer (page 1, size
                                                        // 1) with exactly the new phone, within this
                                                        // merchant.
                                                        cloudParams["filter"] = JsonConvert.SerializeObject(new 
                                                        {
                                                            Logic = "And",
                                                            Filters = new[]
                                                            {
                                                                new { Field = "Phone", Operator = "EQ", Value = newPhone }
                                                            }
                                                        });
                                                        
                                                        // Add merchant ID filter
                                                        cloudParams["merchantId"] = cloudSettings.MerchantId;
                                                        
                                                        // Query the cloud
                                                        var duplicateResponse = await cloudHttpClient.GetCloudListAsync<CloudLoyaltyCustomerModel>("loyalty/customer", 1, 1, cloudParams);
                                                        
                                                        // A match blocks the change only when it belongs to
                                                        // another cloud customer; finding this same customer
                                                        // is accepted.
                                                        if (duplicateResponse?.Data?.List != null && 
                                                            duplicateResponse.Data.List.Count > 0 && 
                                                            duplicateResponse.Data.List[0].Id != items.CloudId)
                                                        {
                                                            // Reject the change - phone number would create a duplicate in cloud
                                                            Logger.Error($"Cannot change phone number to {newPhone} - already exists in cloud for a different customer");
                                                            myResponse.WithContentType("application/json");
                                                            myResponse.WithCORS();
                                                            myResponse.WithCode(HttpStatusCode.BadRequest);
                                                            
                                                            // Use a clear and direct message
                                                            GZipResponse("A customer with this phone number already exists in the cloud database", myRequest, myResponse);
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception cloudEx) when (cloudEx is System.Net.Http.HttpRequestException && cloudEx.Message.Contains("500"))
                                        {
                                            // Handle 500 errors gracefully - the cloud API has issues
                                            Logger.Warn($"Cloud API returned 500 error when fetching customer. Skipping phone validation: {cloudEx.Message}");
                                            
                                            // If the cloud API is broken, we'll perform a basic phone duplication check only
                                            if (!string.IsNullOrEmpty(items.Phone))
                                            {
                                                // When fetching the original failed with a message
                                                // containing 500, the original phone is unknown. The
                                                // posted phone is then checked against the cloud
                                                // directly, and any other customer holding it blocks
                                                // the request.
                                                var cloudParams = new Dictionary<string, string>();
                                                cloudParams["filter"] = JsonConvert.SerializeObject(new 
                                                {
                                                    Logic = "And",
                                                    Filters = new[]
                                                    {
                                                        new { Field = "Phone", Operator = "EQ", Value = items.Phone }
                                                    }
                                                });
                                                
                                                // Add merchant ID filter
                                                cloudParams["merchantId"] = cloudSettings.MerchantId;
                                                
                                                // Query the cloud - this should still work even if fetching the original record fails
                                                try
                                                {
                                                    // The duplicate query has its own try, so its
                                                    // failure does not escape the filtered catch.
                                                    var duplicateResponse = await cloudHttpClient.GetCloudListAsync<CloudLoyaltyCustomerModel>("loyalty/customer", 1, 1, cloudParams);
                                                    
                                                    if (duplicateResponse?.Data?.List != null && 
                                                        duplicateResponse.Data.List.Count > 0 && 
                                                        duplicateResponse.Data.List[0].Id != items.CloudId)
                                                    {
                                                        // Reject the change - phone number would create a duplicate in cloud
                                                        Logger.Error($"Cannot change phone number to {items.Phone} - already exists in cloud for a different customer");
                                                        myResponse.WithContentType("application/json");
                                                        myResponse.WithCORS();
                                                        myResponse.WithCode(HttpStatusCode.BadRequest);
                                                        
                                                        // Use a clear and direct message
                                                        GZipResponse("A customer with this phone number already exists in the cloud database", myRequest, myResponse);
                                                        return;
                                                    }
                                                }
                                                catch (Exception filterEx)
                                                {
                                                    // If this check fails as well, the request goes
                                                    // ahead without any cloud duplicate check.
                                                    Logger.Error($"Error checking for duplicate phone in cloud: {filterEx.Message}");
                                                    // Continue with best effort - we'll let the API handle duplicates later
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other error while fetching or comparing is logged
                                        // and the request goes ahead. Only errors that pass the
                                        // 500 filter take the direct check above.
                                        Logger.Exception(ex);
                                        Logger.Error($"Error checking original cloud record: {ex.Message}");
                                        // Continue with best effort - we'll let the API handle validation later
                                    }
                                }
                                
                                // First find if we already have a local record with this CloudId
                                var existingCloudCustomer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.CloudId == items.CloudId).First();
                                
                                // A local row that already holds this cloud id turns the
                                // cloud-only post into an update of that row.
                                if (existingCloudCustomer != null)
                                {
                                    Logger.Info($"Found local record with CloudId {items.CloudId}, using local ID: {existingCloudCustomer.Id}");
                                    
                                    // Make sure we're updating the local record, not creating a new one
                                    items.Id = existingCloudCustomer.Id;
                                    
                                    // Use a transaction to ensure atomic update
                                    using (var tran = MySqlORM.DB.CreateUnitOfWork())
                                    {
                                        // items now carries that row's Id, so InsertOrUpdate
                                        // writes the posted fields onto the existing row instead
                                        // of adding one.
                                        try
                                        {
                                            // PREVENT CREATION: Always use Update, never Insert for existing customers
                                            myEntity = MySqlORM.DB.GetGuidRepository<LoyaltyCustomers>().InsertOrUpdate(items);
                                            
                                            tran.Commit();
                                            // From here on the request counts as local:
                                            // isCloudOnly is cleared and myEntity is set. That
                                            // skips both the cloud duplicate check and the insert
                                            // below, while the cloud sync still runs.
                                            Logger.Info($"Updated local customer with ID: {myEntity.Id}");
                                            
                                            // IMPORTANT: Set isCloudOnly to false since we've handled this locally
                                            isCloudOnly = false;
                                        }
                                        catch (Exception ex)
                                        {
                                            tran.Rollback();
                                            Logger.Exception(ex);
                                            Logger.Error($"Error updating loyalty customer: {ex.Message}");
                                            // The rollback is followed by a rethrow, so the outer
                                            // catch answers 400 with the error message.
                                            throw;
                                        }
                                    }
                                }
                                // End of CloudId handling block
                            }
                            else 
                            {
                                // For non-cloud records, check if phone number already exists in local database
                                if (!string.IsNullOrEmpty(items.Phone))
                                {
                                    // Local duplicate check for records that are not cloud-only:
                                    // any existing row with the same phone rejects the request, so
                                    // posting the same customer twice is refused. An empty phone
                                    // skips the check.
                                    var existingCustomer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Phone == items.Phone).First();
                                    
                                    if (existingCustomer != null)
                                    {
                                        // Return duplicate phone error
                                        myResponse.WithContentType("application/json");
                                        myResponse.WithCORS();
                                        myResponse.WithCode(HttpStatusCode.BadRequest);
                                        // The answer is sent before any cloud call or insert
                                        // happens.
                                        GZipResponse("A customer with this phone number already exists", myRequest, myResponse);
                                        return;
                                    }
                                }
                            }
                            
                            // Check cloud database for duplicate phone number if not a cloud-only update
                            if (!string.IsNullOrEmpty(items.Phone) && isCloudSyncEnabled && !isCloudOnly && myEntity == null)
                            {
                                // Runs only for a genuine create: a non-empty phone, sync on, not
                                // cloud-only and nothing written yet. Here any cloud customer with
                                // the phone blocks the request; ids are not compared.
                                try
                                {
                                    // Get base URL
                                    string baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                                    var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);
                                    
                                    // Search cloud for phone number
                                    var cloudParams = new Dictionary<string, string>();
                                    cloudParams["filter"] = JsonConvert.SerializeObject(new 
                                    {
                                        Logic = "And",
                                        Filters = new[]
                                        {
                                            new { Field = "Phone", Operator = "EQ", Value = items.Phone }
                                        }
                                    });
                                    
                                    // Add merchant ID filter
                                    cloudParams["merchantId"] = cloudSettings.MerchantId;
                                    
                                    // Query the cloud
                                    var cloudResponse = await cloudHttpClient.GetCloudListAsync<CloudLoyaltyCustomerModel>("loyalty/customer", 1, 1, cloudParams);
                                    
                                    // A single match on page 1 is enough to block the insert.
                                    if (cloudResponse?.Data?.List != null && cloudResponse.Data.List.Count > 0)
                                    {
                                        // Duplicate found in cloud - block insertion
                                        myResponse.WithContentType("application/json");
                                        myResponse.WithCORS();
                                        myResponse.WithCode(HttpStatusCode.BadRequest);
                                        GZipResponse("A customer with this phone number already exists in the cloud database", myRequest, myResponse);
                                        return;
                                    }
                                    
                                    // No duplicate found in cloud - proceed with local insertion
                                }
                                catch (Exception ex)
                                {
                                    // Log error but continue with local insert on cloud query failure
                                    Logger.Exception(ex);
                                    // A failed cloud query does not block the insert.
                                    Logger.Error($"Error checking cloud for duplicate customer: {ex.Message}, continuing with local operation");
                                    // We'll let the DB constraints handle potential duplicates locally
                                }
                            }

                            // Generate an idempotency key for this operation
                            string idempotencyKey = _syncRepository.GenerateIdempotencyKey("LoyaltyCustomer", items.Phone, isCloudOnly ? SyncOperation.Update : SyncOperation.Create);
                            
                            // IMPORTANT: Only save locally if this is not a cloud-only update
                            // This prevents creating duplicates when the cloud API already handled it
                            if (!isCloudOnly && myEntity == null)
                            {
                                // Save to local database
                                using (var tran = MySqlORM.DB.CreateUnitOfWork())
                                {
                                    // The insert runs only for new local records. A cloud-only
                                    // post that found a local row already has myEntity set, and
                                    // one that did not goes to the branch below instead.
                                    try
                                    {
                                        // The returned entity is what the sync step below uses,
                                        // including its Id as the sync key when there is no cloud
                                        // id.
                                        myEntity = MySqlORM.DB.GetRepository<LoyaltyCustomers>().Insert(items);
                                        tran.Commit();
                                        Logger.Info($"Successfully inserted loyalty customer with ID: {myEntity.Id}");
                                    }
                                    catch (Exception ex)
                                    {
                                        tran.Rollback();
                                        Logger.Exception(ex);
                                        Logger.Error($"Error inserting loyalty customer: {ex.Message}");
                                        // The rollback leaves nothing stored, and the rethrow ends
                                        // the request as 400 before any cloud sync.
                                        throw; // Let it flow to the outer handler
                                    }
                                }
                            }
                            else if (myEntity == null)
                            {
                                // For cloud-only updates, use the items object as our response without local creation
                                Logger.Info($"Using cloud-only record without local insertion");
                                // Cloud-only post with no local row: the posted object itself
                                // becomes the response and the sync target, and nothing is stored
                                // locally.
                                myEntity = items;
                            }

                            // Sync with cloud if enabled
                            if (isCloudSyncEnabled && myEntity != null)
                            {
                                // Sync runs after the local write. Its failures are only logged,
                                // so the client still gets 200 with the saved customer.
                                try
                                {
                                    Logger.Info($"Preparing to sync with cloud. IsCloudOnly: {isCloudOnly}, CloudId: {myEntity.CloudId}");
                                    
                                    // Parse name parts with safe handling for null values
                                    string firstName = string.Empty;
                                    string lastName = string.Empty;
                                    
                                    if (!string.IsNullOrEmpty(myEntity.Name))
                                    {
                                        // Splits on single spaces and drops empty pieces. For
                                        // example, 'Ana Maria Lopez' gives first 'Ana' and last
                                        // 'Maria Lopez', 'Ana' gives 'Ana' for both, and a name of
                                        // only spaces gives no pieces and takes the placeholder
                                        // branch.
                                        var nameParts = myEntity.Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (nameParts.Length >= 1)
                                        {
                                            // If only one name part exists, we need to handle it specially
                                            if (nameParts.Length >= 2)
                                            {
                                                firstName = nameParts[0];
                                                // Everything after the first piece is joined back
                                                // with single spaces, so extra spaces inside the
                                                // name collapse.
                                                lastName = string.Join(" ", nameParts.Skip(1));
                                            }
                                            else
                                            {
                                                // IMPORTANT: Use the same value for both first and last name if only one is provided
                                                // This ensures validation requirements are met for cloud API
                                                firstName = nameParts[0];
                                                lastName = nameParts[0];
                                                Logger.Info("Using the same value for both first and last name to satisfy API validation");
                                            }
                                        }
                                        else
                                        {
                                            // If we somehow have an empty array, use placeholders
                                            firstName = "Customer";
                                            // Reached for a name made only of spaces, which passes
                                            // IsNullOrEmpty but splits into nothing.
                                            lastName = "Customer"; 
                                            Logger.Info("Using placeholder name 'Customer' for empty name to satisfy API validation");
                                        }
                                    }
                                    else
                                    {
                                        // Use placeholder if no name provided to avoid validation errors
                                        firstName = "Customer";
                                        lastName = "Customer";
                                        Logger.Info("Using placeholder name 'Customer' for null name to satisfy API validation");
                                    }
                                    
                                    // Create the entity ID that will be passed to the sync client
                                    // For cloud-only records, check for CloudId and use it directly
                                    string entityIdForSync;
                                    // The sync client gets the cloud id when there is one, and
                                    // otherwise the local Id as text, such as '57'.
                                    if (!string.IsNullOrEmpty(myEntity.CloudId))
                                    {
                                        // Use CloudId directly for cloud records
                                        entityIdForSync = myEntity.CloudId;
                                    }
                                    else
                                    {
                                        // For local records, use the integer ID
                                        entityIdForSync = myEntity.Id.ToString();
                                    }
                                    
                                    // When CloudId exists, use Update, otherwise Create
                                    SyncOperation operation = string.IsNullOrEmpty(myEntity.CloudId) 
                                        ? SyncOperation.Create 
                                        : SyncOperation.Update;
                                        
                                    // Create for a record without a cloud id and Update otherwise,
                                    // so a cloud-only post, which always has a cloud id, is sent
                                    // as an update.
                                    Logger.Info($"Syncing customer with cloud - Operation: {operation}, ID: {entityIdForSync}");
                                    
                                    // IMPORTANT: ALWAYS PREVENT DUPLICATE CONSTRAINT ERRORS
                                    // If this looks like a Create operation but there's already a phone number in the cloud
                                    // that doesn't match our CloudId, we'd get a duplicate constraint error
                                    bool accountCreated = false;
                                    // For a new record the account endpoint is tried first. It is
                                    // given the local Id as its key and the same name, contact and
                                    // point values as the customer model, with points cast to int
                                    // and status reduced to 1 or 0.
                                    if (operation == SyncOperation.Create && string.IsNullOrEmpty(myEntity.CloudId))
                                    {
                                        // Try to use the loyalty account endpoint which can handle both account and customer creation
                                        Logger.Info("Using loyalty account endpoint to create both customer and account");
                                        
                                        // Create a CloudLoyaltyAccountModel for the account endpoint
                                        var accountModel = new CloudLoyaltyAccountModel
                                        {
                                            MerchantId = cloudSettings.MerchantId,
                                            StoreId = cloudSettings.StoreId,
                                            CustomerFirstName = firstName,
                                            CustomerLastName = lastName,
                                            CustomerEmail = myEntity.Email ?? string.Empty,
                                            CustomerPhone = myEntity.Phone ?? string.Empty,
                                            CustomerBirthDate = myEntity.Birthday,
                                            CustomerExternalId = myEntity.MemberId,
                                            PointsBalance = (int)myEntity.Points,
                                            LifetimePoints = (int)myEntity.SalesPoints,
                                            Status = myEntity.Status == 1 ? 1 : 0
                                        };
                                        
                                        // First try with loyalty account endpoint which may handle this better
                                        var (accountSuccess, accountCloudId) = await _accountCloudClient.SyncAsync(
                                            myEntity.Id.ToString(),
                                            accountModel,
                                            SyncOperation.Create
                                        );
                                        
                                        // Success needs both a true flag and a non-empty id. The
                                        // id is then written to the local row's CloudId and to the
                                        // entity, and the plain customer sync below is skipped.
                                        if (accountSuccess && !string.IsNullOrEmpty(accountCloudId))
                                        {
                                            Logger.Info($"Successfully created loyalty account with ID: {accountCloudId}");
                                            
                                            // Update local record with the account cloud ID
                                            MySqlORM.DB.Update<LoyaltyCustomers>()
                                                .Where(c => c.Id == myEntity.Id)
                                                .Set(c => c.CloudId == accountCloudId)
                                                .ExecuteAffrows();
                                                
                                            // Update entity object
                                            myEntity.CloudId = accountCloudId;
                                            // accountCreated tells the step below that the
                                            // customer already exists in the cloud under
                                            // accountCloudId.
                                            accountCreated = true;
                                            Logger.Info($"Stored loyalty account ID {accountCloudId} in CloudId field");
                                        }
                                        else
                                        {
                                            // If account creation failed, fall back to the direct customer sync below
                                            Logger.Error("Failed to create loyalty account and customer");
                                        }
                                    }
                                    
                                    // Create common model for cloud sync
                                    var cloudModel = new CloudLoyaltyCustomerModel
                                    {
                                        Id = myEntity.CloudId,  // Use CloudId as the primary Id
                                        MerchantId = cloudSettings.MerchantId,
                                        StoreId = cloudSettings.StoreId,
                                        FirstName = firstName,
                                        LastName = lastName,
                                        Email = myEntity.Email ?? string.Empty,
                                        Phone = myEntity.Phone ?? string.Empty,
                                        BirthDate = myEntity.Birthday,
                                        ExternalId = myEntity.MemberId,
                                        PointsBalance = (int)myEntity.Points,
                                        Status = myEntity.Status == 1 ? 1 : 0,
                                        LifetimePoints = (int)myEntity.SalesPoints,
                                        JoinDate = myEntity.CreatedAt,
                                        LastActivityDate = DateTime.UtcNow,
                                        Notes = myEntity.Notes
                                    };
                                    
                                    // Avoid validation errors:
                                    // If we have a firstName but no lastName, fill in the last name as well
                                    // This works around a validation bug in the cloud API
                                    if (!string.IsNullOrEmpty(cloudModel.FirstName) && string.IsNullOrEmpty(cloudModel.LastName))
                                    {
                                        Logger.Info("Cloud API validation fix: Setting both first and last name to handle API validation");
                                        // If there is only one name part, use it for both fields to satisfy validation
                                        if (cloudModel.FirstName.Length > 1)
                                        {
                                            // We have a full name without space, split it
                                            cloudModel.LastName = cloudModel.FirstName.Substring(cloudModel.FirstName.Length / 2);
                                            cloudModel.FirstName = cloudModel.FirstName.Substring(0, cloudModel.FirstName.Length / 2);
                                        }
                                        else
                                        {
                                            // Just use the same name for both fields
                                            cloudModel.LastName = cloudModel.FirstName;
                                        }
                                        Logger.Info($"Updated names: FirstName='{cloudModel.FirstName}', LastName='{cloudModel.LastName}'");
                                    }
                                    else if (string.IsNullOrEmpty(cloudModel.FirstName) && string.IsNullOrEmpty(cloudModel.LastName) && !string.IsNullOrEmpty(myEntity.Name))
                                    {
                                        // If we still have empty names but have a name string, use it for both fields
                                        cloudModel.FirstName = myEntity.Name;
                                        cloudModel.LastName = myEntity.Name;
                                        Logger.Info($"Set both first and last names to entity name: {myEntity.Name}");
                                    }
                                    
                                    // Make sure the Id property uses CloudId for cloud-only records
                                    if (isCloudOnly && !string.IsNullOrEmpty(myEntity.CloudId))
                                    {
                                        // Always override Id with CloudId for cloud-only records
                                        cloudModel.Id = myEntity.CloudId;
                                        Logger.Info($"Setting cloud model Id to CloudId: {cloudModel.Id}");
                                    }
                                    
                                    // When the account call succeeded, its result stands in for
                                    // the customer sync: success is true and newCloudId is the
                                    // account id just stored.
                                    bool success = accountCreated;
                                    string newCloudId = myEntity.CloudId;
                                    // Otherwise the customer client creates or updates the cloud
                                    // record and returns the cloud id to keep.
                                    if (!accountCreated)
                                    {
                                        (success, newCloudId) = await _customerCloudClient.SyncAsync(
                                            entityIdForSync, 
                                            cloudModel,
                                            operation
                                        );
                                    }
                                    
                                    // A success without an id changes nothing. A failure is
                                    // logged, and the request still returns 200.
                                    if (success && !string.IsNullOrEmpty(newCloudId))
                                    {
                                        // && binds tighter than ||, so local records always store
                                        // the returned cloud id, while a cloud-only record is
                                        // written only when it has a positive Id and the id
                                        // changed. For example, a cloud-only post that keeps its
                                        // cloud id causes no database write.
                                        Logger.Info($"Cloud sync successful, cloud ID: {newCloudId}");
                                        
                                        // Safety check: Ensure we're not updating a record with Id = 0
                                        if (!isCloudOnly || myEntity.Id > 0 && myEntity.CloudId != newCloudId)
                                        {
                                            // Update the local customer with the cloud ID
                                            MySqlORM.DB.Update<LoyaltyCustomers>()
                                                .Where(c => c.Id == myEntity.Id)
                                                .Set(c => c.CloudId == newCloudId)
                                                .ExecuteAffrows();
                                        }
                                        
                                        // Update entity object
                                        myEntity.CloudId = newCloudId;
                                    }
                                    else if (!success)
                                    {
                                        // Log the failure but continue processing
                                        Logger.Error($"Cloud sync failed for operation {operation} with entity ID {entityIdForSync}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions from either client or from the cloud id update
                                    // are logged, and the response still reports the entity as
                                    // saved.
                                    Logger.Exception(ex);
                                    Logger.Error($"Cloud sync failed for loyalty customer: {ex.Message}");
                                }
                            }
                            
                            // ENSURE FRONTEND RECEIVES PROPER CLOUD ID: For cloud-only records, ensure the backend response has the right format
                            if (isCloudOnly)
                            {
                                // Ensure the record has the proper source marker so frontend knows it's a cloud record
                                myEntity.Optional = "CLOUD";
                            }
                            
                            // EnsureNotNull fills null strings on the entity just before it is
                            // serialised, whether it was inserted, updated or taken from the
                            // posted body.
                            var json = SerializeData(EnsureNotNull(myEntity));
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // Errors anywhere above, including a rethrown insert or update failure, answer
                    // 400 with the message.
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
                return;
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());

            Route.Add($"{route}/{{id}}", async (myRequest, myResponse, data) =>
            {
                // PUT handler. It updates a customer by local Id. For records marked cloud-only,
                // it updates the cloud copy and stores locally only when a row with the same cloud
                // id exists. With sync on, the result is then pushed to the cloud as an update.
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            Logger.Info("PUT loyalty customer request: " + stringJSON);
                            
                            // The body's Id, CloudId and Optional fields choose the branch below.
                            // The path id is read in the marker test and is used as the Id when
                            // the body Id is 0. A null body fails on the log line below and ends
                            // as 400.
                            var items = JsonConvert.DeserializeObject<LoyaltyCustomers>(stringJSON);
                            Logger.Info($"Processing customer - ID: {items.Id}, Phone: {items.Phone}, CloudId: {items.CloudId}");
                            
                            // Check cloud settings
                            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                            // The same five-part cloud test as the other handlers.
                            bool isCloudSyncEnabled = cloudSettings != null
                                && cloudSettings.CloudSyncEnabled
                                && cloudSettings.IsComponentEnabled("loyalty")
                                && !string.IsNullOrEmpty(cloudSettings.AccessToken)
                                && !string.IsNullOrEmpty(cloudSettings.MerchantId);
                            
                            LoyaltyCustomers myEntity = null;
                            // A record counts as cloud-only when it has a cloud id plus either the
                            // CLOUD marker or the marker Id. The flag can be cleared later when a
                            // local row with that cloud id turns up.
                            bool isCloudOnly = false;
                            
                            // Handle cloud-only updates
                            if (!string.IsNullOrEmpty(items.CloudId))
                            {
                                if (items.Optional == "CLOUD" || items.Id == 9999999)
                                {
                                    isCloudOnly = true;
                                    Logger.Info($"Processing cloud-only customer with cloud ID: {items.CloudId}");
                                }
                                else
                                {
                                    // This is a local record with a cloud ID
                                    Logger.Info($"Processing local customer with cloud ID: {items.CloudId}");
                                }
                            }
                            
                            // Special case for ID = 9999999 (cloud-only record identifier)
                            if (items.Id == 9999999 || uint.Parse(data["id"]) == 9999999)
                            {
                                // The marker Id in the body or in the path forces cloud-only mode,
                                // but only together with a cloud id; without one the request fails
                                // with 400. The path id must parse as an unsigned integer here
                                // unless the body already carries the marker.
                                if (!string.IsNullOrEmpty(items.CloudId))
                                {
                                    // This is definitely a cloud-only update
                                    isCloudOnly = true;
                                    Logger.Info($"Processing special case ID=9999999 as cloud-only update for CloudId: {items.CloudId}");
                                    
                                    // Force the update to go to cloud by marking this explicitly
                                    items.Optional = "CLOUD";
                                }
                                else
                                {
                                    // This is invalid - we can't update a record with ID=9999999 and no CloudId
                                    Logger.Error("Cannot update record with ID=9999999 without CloudId");
                                    throw new Exception("Invalid cloud record: missing CloudId");
                                }
                            }
                            
                            // Handle cloud-only records by updating cloud only
                            if (isCloudOnly && !string.IsNullOrEmpty(items.CloudId))
                            {
                                // The response object is the posted object itself, so later
                                // changes to either show up in both.
                                Logger.Info("Processing cloud-only customer - will not create local record");
                                
                                // Just create a response model from the input items
                                myEntity = items;
                                
                                // Ensure this remains marked as cloud-only
                                myEntity.Optional = "CLOUD";
                                
                                // NEW VALIDATION: STRICT PHONE NUMBER CHANGE CHECK
                                // Check if phone number is changing. If so, verify it doesn't exist in cloud already
                                if (isCloudSyncEnabled)
                                {
                                    // Unlike POST, this check runs even when the body phone is
                                    // empty; an empty new phone skips only the duplicate query.
                                    try
                                    {
                                        // Get base URL
                                        string baseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                                        var cloudHttpClient = new CloudHttpClient(cloudSettings, baseUrl);
                                        
                                        try
                                        {
                                            // First get the current record from cloud to compare phone numbers
                                            var cloudResponse = await cloudHttpClient.GetCloudItemAsync<CloudLoyaltyCustomerModel>("loyalty/customer", items.CloudId);
                                            
                                            // A null answer from the cloud skips the comparison,
                                            // and the update goes ahead.
                                            if (cloudResponse?.Data != null)
                                            {
                                                // Compare phone numbers
                                                string originalPhone = cloudResponse.Data.Phone ?? string.Empty;
                                                string newPhone = myEntity.Phone ?? string.Empty;
                                                
                                                // If phone number is changing, make sure it is not taken by another customer
                                                if (originalPhone != newPhone)
                                                {
                                                    Logger.Info($"PHONE NUMBER CHANGE DETECTED for cloud record: {originalPhone} -> {newPhone}");
                                                    
                                                    // Only check for duplicates if we're actually changing TO a new phone number
                                                    if (!string.IsNullOrEmpty(newPhone) && newPhone != originalPhone)
                                                    {
                                                        // Update the cloud API call to check for duplicate phone in cloud
                                                        var cloudParams = new Dictionary<string, string>();
                                                        // Asks for at most one cloud customer with exactly
                                                        // the new phone, within this merchant.
                                                        cloudParams["filter"] = JsonConvert.SerializeObject(new 
                                                        {
                                                            Logic = "And",
                                                            Filters = new[]
                                                            {
                                                                new { Field = "Phone", Operator = "EQ", Value = newPhone }
                                                            }
                                                        });
                                                        
                                                        // Add merchant ID filter
                                                        cloudParams["merchantId"] = cloudSettings.MerchantId;
                                                        
                                                        // Query the cloud
                                                        var duplicateResponse = await cloudHttpClient.GetCloudListAsync<CloudLoyaltyCustomerModel>("loyalty/customer", 1, 1, cloudParams);
                                                        
                                                        // A match blocks the change only when it belongs to
                                                        // another cloud customer.
                                                        if (duplicateResponse?.Data?.List != null && 
                                                            duplicateResponse.Data.List.Count > 0 && 
                                                            duplicateResponse.Data.List[0].Id != items.CloudId)
                                                        {
                                                            // Reject the change - phone number would create a duplicate in cloud
                                                            Logger.Error($"Cannot change phone number to {newPhone} - already exists in cloud for a different customer");
                                                            myResponse.WithContentType("application/json");
                                                            myResponse.WithCORS();
                                                            myResponse.WithCode(HttpStatusCode.BadRequest);
                                                            
                                                            // Use a clear and direct message
                                                            GZipResponse("A customer with this phone number already exists in the cloud database", myRequest, myResponse);
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception cloudEx) when (cloudEx is System.Net.Http.HttpRequestException && cloudEx.Message.Contains("500"))
                                        {
                                            // Handle 500 errors gracefully - the cloud API has issues
                                            Logger.Warn($"Cloud API returned 500 error when fetching customer. Skipping phone validation: {cloudEx.Message}");
                                            
                                            // If the cloud API is broken, we'll perform a basic phone duplication check only
                                            if (!string.IsNullOrEmpty(myEntity.Phone))
                                            {
                                                // The same direct duplicate check as in POST, used
                                                // when the original record could not be fetched
                                                // because of a 500 error.
                                                var cloudParams = new Dictionary<string, string>();
                                                cloudParams["filter"] = JsonConvert.SerializeObject(new 
                                                {
                                                    Logic = "And",
                                                    Filters = new[]
                                                    {
                                                        new { Field = "Phone", Operator = "EQ", Value = myEntity.Phone }
                                                    }
                                                });
                                                
                                                // Add merchant ID filter
                                                cloudParams["merchantId"] = cloudSettings.MerchantId;
                                                
                                                // Query the cloud - this should still work even if fetching the original record fails
                                                try
                                                {
                                                    var duplicateResponse = await cloudHttpClient.GetCloudListAsync<CloudLoyaltyCustomerModel>("loyalty/customer", 1, 1, cloudParams);
                                                    
                                                    if (duplicateResponse?.Data?.List != null && 
                                                        duplicateResponse.Data.List.Count > 0 && 
                                                        duplicateResponse.Data.List[0].Id != items.CloudId)
                                                    {
                                                        // Reject the change - phone number would create a duplicate in cloud
                                                        Logger.Error($"Cannot change phone number to {myEntity.Phone} - already exists in cloud for a different customer");
                                                        myResponse.WithContentType("application/json");
                                                        myResponse.WithCORS();
                                                        myResponse.WithCode(HttpStatusCode.BadRequest);
                                                        
                                                        // Use a clear and direct message
                                                        GZipResponse("A customer with this phone number already exists in the cloud database", myRequest, myResponse);
                                                        return;
                                                    }
                                                }
                                                catch (Exception filterEx)
                                                {
                                                    // A failure here leaves the update without a cloud
                                                    // duplicate check.
                                                    Logger.Error($"Error checking for duplicate phone in cloud: {filterEx.Message}");
                                                    // Continue with best effort - we'll let the API handle duplicates later
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other error while checking is logged, and the update
                                        // goes ahead.
                                        Logger.Exception(ex);
                                        Logger.Error($"Error checking phone number change: {ex.Message}");
                                        // Continue with best effort - we'll let the API handle validation later
                                    }
                                }
                                
                                // Check if we have a local record with this CloudId
                                var existingCloudCustomer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.CloudId == items.CloudId).First();
                                
                                // If a local row has this cloud id, the update lands on that row
                                // and the request counts as local from here on, so the sync result
                                // is stored on that row.
                                if (existingCloudCustomer != null)
                                {
                                    Logger.Info($"Found local record with CloudId {items.CloudId}, using local ID: {existingCloudCustomer.Id}");
                                    
                                    // Update to the proper local ID
                                    items.Id = existingCloudCustomer.Id;
                                    
                                    // PREVENT CREATION: Always use Update, never Insert
                                    myEntity = MySqlORM.DB.GetGuidRepository<LoyaltyCustomers>().InsertOrUpdate(items);
                                    // The whole posted object is written using the existing row's
                                    // Id.
                                    Logger.Info($"Updated local customer with ID: {myEntity.Id} and CloudId: {myEntity.CloudId}");
                                    
                                    // IMPORTANT: Now we have a local record, no need to treat as cloud-only
                                    isCloudOnly = false;
                                }
                            }
                            // Check if the ID is provided - update existing customer
                            else if (items.Id > 0 || uint.Parse(data["id"]) != 0)
                            {
                                // IMPORTANT: Handle customer ID correctly 
                                uint customerId = items.Id > 0 ? items.Id : uint.Parse(data["id"]);
                                // The body Id wins over the path id. For example, PUT .../15 with
                                // body Id 0 updates row 15, and with body Id 20 it updates row 20.
                                var existingCustomer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == customerId).First();
                                
                                if (existingCustomer != null)
                                {
                                    // Update the existing customer, keeping its cloud ID if none was sent
                                    items.Id = customerId;
                                    // An empty cloud id in the body keeps the stored one, so a
                                    // client that leaves it out does not cut the row off from its
                                    // cloud record.
                                    items.CloudId = !string.IsNullOrEmpty(items.CloudId) ? items.CloudId : existingCustomer.CloudId;
                                    
                                    // CRITICAL: Only update local DB for non-cloud-only records
                                    if (!isCloudOnly)
                                    {
                                        // PREVENT CREATION: Always use Update, never Insert
                                        myEntity = MySqlORM.DB.GetGuidRepository<LoyaltyCustomers>().InsertOrUpdate(items);
                                        // The local update is done; the cloud sync below reads its
                                        // values from this saved entity.
                                        Logger.Info($"Updated local customer with ID: {myEntity.Id}");
                                    }
                                    else
                                    {
                                        // For cloud-only, just use the items as our response
                                        myEntity = items;
                                    }
                                }
                                else
                                {
                                    // An Id with no local row fails the request with 400 rather
                                    // than creating the customer.
                                    Logger.Error($"Customer with ID {customerId} not found in local database");
                                    throw new Exception($"Customer with ID {customerId} not found");
                                }
                            }
                            else
                            {
                                // Reached when both the body Id and the path id are 0.
                                Logger.Error("Invalid customer ID for update");
                                throw new Exception("Invalid customer ID for update");
                            }
                            
                            // Only sync with cloud if enabled
                            if (isCloudSyncEnabled)
                            {
                                try
                                {
                                    // Sync runs after the local update. Only for cloud-only
                                    // records does a sync failure change the response.
                                    Logger.Info($"Preparing to sync with cloud. IsCloudOnly: {isCloudOnly}, CloudId: {myEntity.CloudId}");
                                    
                                    // Parse name parts with safe handling for null values
                                    string firstName = string.Empty;
                                    string lastName = string.Empty;
                                    
                                    if (!string.IsNullOrEmpty(myEntity.Name))
                                    {
                                        // The same splitting rule as POST: the first piece is the
                                        // first name, the rest joined by spaces is the last name,
                                        // and a single piece fills both.
                                        var nameParts = myEntity.Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (nameParts.Length >= 1)
                                        {
                                            // If only one name part exists, we need to handle it specially
                                            if (nameParts.Length >= 2)
                                            {
                                                firstName = nameParts[0];
                                                lastName = string.Join(" ", nameParts.Skip(1));
                                            }
                                            else if (nameParts.Length >= 1)
                                            {
                                                // IMPORTANT: Use the same value for both first and last name if only one is provided
                                                // This ensures validation requirements are met for cloud API
                                                firstName = nameParts[0];
                                                lastName = nameParts[0];
                                                Logger.Info("Using the same value for both first and last name to satisfy API validation");
                                            }
                                            else
                                            {
                                                // If we somehow have an empty array, use placeholders
                                                firstName = "Customer";
                                                lastName = "Customer";
                                                Logger.Info("Using placeholder name 'Customer' for empty name to satisfy API validation");
                                            }
                                        }
                                        else
                                        {
                                            // Use placeholder if name parsing resulted in no name parts
                                            firstName = "Customer";
                                            lastName = "Customer";
                                            Logger.Info("Using placeholder name 'Customer' for empty name to satisfy API validation");
                                        }
                                    }
                                    else
                                    {
                                        // Use placeholder if no name provided to avoid validation errors
                                        firstName = "Customer";
                                        lastName = "Customer";
                                        Logger.Info("Using placeholder name 'Customer' for null name to satisfy API validation");
                                    }
                                    
                                    // Create the entity ID that will be passed to the sync client
                                    // For cloud-only records, check for CloudId and use it directly
                                    string entityIdForSync;
                                    // The cloud id is the sync key when present; otherwise the
                                    // local Id as text is used.
                                    if (!string.IsNullOrEmpty(myEntity.CloudId))
                                    {
                                        // Use CloudId directly for cloud records
                                        entityIdForSync = myEntity.CloudId;
                                    }
                                    else
                                    {
                                        // For local records, use the integer ID
                                        entityIdForSync = myEntity.Id.ToString();
                                    }
                                    
                                    // PUT never creates in the cloud: even a local record without
                                    // a cloud id is sent as an Update keyed by its local Id.
                                    SyncOperation operation = SyncOperation.Update; // Always update existing records
                                        
                                    Logger.Info($"Syncing customer with cloud - Operation: {operation}, ID: {entityIdForSync}");
                                    
                                    // Create common model for cloud sync
                                    var cloudModel = new CloudLoyaltyCustomerModel
                                    {
                                        Id = myEntity.CloudId,  // Use CloudId as the primary Id
                                        MerchantId = cloudSettings.MerchantId,
                                        StoreId = cloudSettings.StoreId,
                                        FirstName = firstName,
                                        LastName = lastName,
                                        Email = myEntity.Email ?? string.Empty,
                                        Phone = myEntity.Phone ?? string.Empty,
                                        BirthDate = myEntity.Birthday,
                                        ExternalId = myEntity.MemberId,
                                        PointsBalance = (int)myEntity.Points,
                                        Status = myEntity.Status == 1 ? 1 : 0,
                                        LifetimePoints = (int)myEntity.SalesPoints,
                                        JoinDate = myEntity.CreatedAt,
                                        LastActivityDate = DateTime.UtcNow,
                                        Notes = myEntity.Notes
                                    };
                                    
                                    // Avoid validation errors:
                                    // If we have a firstName but no lastName, fill in the last name as well
                                    // This works around a validation bug in the cloud API
                                    if (!string.IsNullOrEmpty(cloudModel.FirstName) && string.IsNullOrEmpty(cloudModel.LastName))
                                    {
                                        Logger.Info("Cloud API validation fix: Setting both first and last name to handle API validation");
                                        // If there is only one name part, use it for both fields to satisfy validation
                                        if (cloudModel.FirstName.Length > 1)
                                        {
                                            // We have a full name without space, split it
                                            cloudModel.LastName = cloudModel.FirstName.Substring(cloudModel.FirstName.Length / 2);
                                            cloudModel.FirstName = cloudModel.FirstName.Substring(0, cloudModel.FirstName.Length / 2);
                                        }
                                        else
                                        {
                                            // Just use the same name for both fields
                                            cloudModel.LastName = cloudModel.FirstName;
                                        }
                                        Logger.Info($"Updated names: FirstName='{cloudModel.FirstName}', LastName='{cloudModel.LastName}'");
                                    }
                                    else if (string.IsNullOrEmpty(cloudModel.FirstName) && string.IsNullOrEmpty(cloudModel.LastName) && !string.IsNullOrEmpty(myEntity.Name))
                                    {
                                        // If we still have empty names but have a name string, use it for both fields
                                        cloudModel.FirstName = myEntity.Name;
                                        cloudModel.LastName = myEntity.Name;
                                        Logger.Info($"Set both first and last names to entity name: {myEntity.Name}");
                                    }
                                    
                                    // Make sure the Id property uses CloudId for cloud-only records
                                    if (isCloudOnly && !string.IsNullOrEmpty(myEntity.CloudId))
                                    {
                                        // Always override Id with CloudId for cloud-only records
                                        cloudModel.Id = myEntity.CloudId;
                                        Logger.Info($"Setting cloud model Id to CloudId: {cloudModel.Id}");
                                    }
                                    
                                    // The result decides the response only for cloud-only records;
                                    // local updates still return 200 when the cloud call reports
                                    // failure.
                                    var (success, newCloudId) = await _customerCloudClient.SyncAsync(
                                        entityIdForSync, 
                                        cloudModel,
                                        operation
                                    );
                                    
                                    if (success && !string.IsNullOrEmpty(newCloudId))
                                    {
                                        Logger.Info($"Cloud sync successful, cloud ID: {newCloudId}");
                                        
                                        // Store the cloud ID on local records, and on cloud-only records with a local ID when it changed
                                        if (!isCloudOnly || myEntity.Id > 0 && myEntity.CloudId != newCloudId)
                                        {
                                            // For a cloud-only record with the marker Id 9999999
                                            // whose cloud id is unchanged, no database write
                                            // happens.
                                            MySqlORM.DB.Update<LoyaltyCustomers>()
                                                .Where(c => c.Id == myEntity.Id)
                                                .Set(c => c.CloudId == newCloudId)
                                                .ExecuteAffrows();
                                        }
                                        
                                        // Update entity object
                                        myEntity.CloudId = newCloudId;
                                    }
                                    else if (!success)
                                    {
                                        // Log the failure; cloud-only records have no other copy, so report it
                                        Logger.Error($"Cloud sync failed for operation {operation} with entity ID {entityIdForSync}");
                                        // Returns before the success answer, so the client does
                                        // not get a 200 for an update that was stored nowhere.
                                        if (isCloudOnly)
                                        {
                                            myResponse.WithContentType("application/json");
                                            myResponse.WithCORS();
                                            myResponse.WithCode(HttpStatusCode.BadRequest);
                                            GZipResponse("Failed to update customer in the cloud database", myRequest, myResponse);
                                            return;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // For a cloud-only record, a thrown cloud error is rethrown
                                    // and reaches the outer 400 with its message; for a local
                                    // record it is only logged and the response stays 200.
                                    Logger.Exception(ex);
                                    Logger.Error($"Cloud sync failed for loyalty customer: {ex.Message}");
                                    // cloud-only records have no other copy, so report it
                                    if (isCloudOnly) throw;
                                }
                            }
                            
                            // ENSURE FRONTEND RECEIVES PROPER CLOUD ID: For cloud-only records, ensure the backend response has the right format
                            if (isCloudOnly)
                            {
                                // Ensure the record has the proper source marker so frontend knows it's a cloud record
                                myEntity.Optional = "CLOUD";
                            }
                            
                            // The entity is answered with its null strings filled, carrying any
                            // new cloud id set above.
                            var json = SerializeData(EnsureNotNull(myEntity));
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // Errors such as a non-numeric path id, a missing local row or a rethrown
                    // cloud error all answer 400 with the message.
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
                return;
            }, SimpleHTTP.Common.HttpMethods.Method.PUT.ToString());

            // DELETE handler. It removes the local row with the given Id and returns the affected
            // row count: 1 when the row existed, 0 when it did not. No cloud client is called, so
            // a cloud copy of the customer remains.
            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream s = myRequest.InputStream)
                    {
                        using (var streamReader = new StreamReader(s, myRequest.ContentEncoding))
                        {
                            LoyaltyCustomers items = new LoyaltyCustomers();
                            // A non-numeric or negative id throws here, and the request ends as
                            // 400.
                            items.Id = uint.Parse(data["id"]);

                            // FreeSql's Where with an entity builds the condition from its primary
                            // key, so only the Id set above decides which row goes.
                            var count = MySqlORM.DB.Delete<LoyaltyCustomers>().Where(items).ExecuteAffrows();
                            // The body is the bare count serialised as JSON.
                            var json = SerializeData(count);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.DELETE.ToString());
        }
    }
}
