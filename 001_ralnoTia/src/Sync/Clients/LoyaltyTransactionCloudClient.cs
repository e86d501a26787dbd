/*
 * Sends local loyalty transactions to a cloud loyalty API as JSON POST requests and reports
 * whether the cloud accepted them, along with any ID it returned. The constructor fixes one
 * HttpClient and one settings object for the instance. Every request builds its URL from the
 * `cloud_base_url` app setting and carries the bearer token and merchant-id headers from those
 * settings. SyncAsync chooses the earning or redemption endpoint from the model's Type. For a
 * redemption it first calls GetDefaultRewardId to fetch a reward ID, then reads both the HTTP
 * status and the body's code. CustomerExistsInCloud is a separate GET probe that folds every
 * failure into false.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Models;
using ralnoTia.Common;
using System.Configuration;

namespace ralnoTia.Sync.Clients
{
    public class LoyaltyTransactionCloudClient
    {
        /// <summary>
        /// Reused for all requests from this instance; when none is injected, each client instance
        /// creates its own.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Read once at construction, so later changes to the stored settings are not seen by an
        /// existing instance.
        /// </summary>
        private readonly SystemCloudSettings _cloudSettings;

        public LoyaltyTransactionCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
        {
            _httpClient = httpClient ?? new HttpClient();
            // When no settings are passed, the first row the ORM select returns is used.
            _cloudSettings = cloudSettings ?? MySqlORM.DB.Select<SystemCloudSettings>().First();
        }

        /// <summary>
        /// Adds the header only for a non-empty key, so a null or "" key sends a request without
        /// one; protected so derived clients can reuse it.
        /// </summary>
        protected void AddIdempotencyKey(HttpRequestMessage request, string idempotencyKey)
        {
            if (!string.IsNullOrEmpty(idempotencyKey))
            {
                request.Headers.Add("Idempotency-Key", idempotencyKey);
            }
        }

        /// <summary>
        /// Returns (false, null) only when sync or the loyalty component is off, and (true,
        /// cloudId) on success. It throws on an unsupported Type, a non-2xx status other than 409,
        /// a non-"0" body code or unparseable JSON; every exception is logged and rethrown.
        /// </summary>
        public async Task<(bool success, string cloudId)> SyncAsync(string entityId, CloudLoyaltyTransactionModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                Logger.Info($"Starting loyalty transaction sync for ID {entityId}, operation: {operation}");
                
                // The null-conditional comparison turns null settings into "disabled", and the
                // short-circuit keeps IsComponentEnabled from being called on null.
                if (_cloudSettings?.CloudSyncEnabled != true || !_cloudSettings.IsComponentEnabled("loyalty"))
                {
                    Logger.Error("Cloud sync is disabled or loyalty component is not enabled");
                    return (false, null);
                }

                string BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];

                // Select endpoint based on transaction type
                string url;
                // Type 1 is earning and Type 2 is redemption; any other value throws here, before
                // any request is sent, and the outer catch logs and rethrows it.
                if (model.Type == 1) // Earning
                {
                    url = $"{BaseUrl}/loyalty/rule/apply";
                }
                else if (model.Type == 2) // Redemption
                {
                    url = $"{BaseUrl}/loyalty/reward/redeem";
                }
                else
                {
                    throw new ArgumentException($"Unsupported transaction type: {model.Type}");
                }

                Logger.Info($"Using endpoint: {url} for transaction type {model.Type}");

                var method = HttpMethod.Post;
                var request = new HttpRequestMessage(method, url);

                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);
                
                // This check only decides whether to log; AddIdempotencyKey repeats the same test.
                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    Logger.Info($"Using idempotency key: {idempotencyKey}");
                }

                // Build API-specific payload
                object payload;
                // Earning sends AccountId as memberId with the amount. Redemption sends the
                // fetched reward ID, OrderId as identifier and Points as quantity. In both, store
                // and merchant fall back to the settings only when the model value is null, not
                // when it is empty.
                if (model.Type == 1)
                {
                    // Earning rule endpoint
                    payload = new
                    {
                        memberId = model.AccountId, // Use accountId as memberId
                        amount = model.Amount,
                        storeId = model.StoreId ?? _cloudSettings.StoreId,
                        merchantId = model.MerchantId ?? _cloudSettings.MerchantId,
                        identifierType = "PURCHASE"
                    };
                }
                else
                {
                    // For redemption, we need a valid rewardId from the cloud API
                    // Get the default reward ID for this store/merchant
                    string rewardId = await GetDefaultRewardId();
                    
                    // Redemption endpoint
                    payload = new
                    {
                        memberId = model.AccountId,
                        rewardId = rewardId,
                        identifier = model.OrderId,
                        storeId = model.StoreId ?? _cloudSettings.StoreId,
                        merchantId = model.MerchantId ?? _cloudSettings.MerchantId,
                        quantity = model.Points
                    };
                }

                // The anonymous object's property names are written as-is, so the JSON keys are
                // the camelCase names above.
                var json = JsonConvert.SerializeObject(payload);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                Logger.Info($"Sending request to {url} with payload: {json}");
                
                // Network failures surface as exceptions from SendAsync and reach the outer catch.
                var response = await _httpClient.SendAsync(request);
                var responseContent = await response.Content.ReadAsStringAsync();

                Logger.Info($"API response status: {(int)response.StatusCode} {response.StatusCode}");
                Logger.Info($"API response content: {responseContent}");

                // A 409 returns (true, null), so a repeated send of an already-recorded
                // transaction counts as synced without a cloud ID.
                if (!response.IsSuccessStatusCode)
                {
                    // Handle 409 Conflict as success (already exists)
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        Logger.Info($"Received 409 Conflict, treating as success");
                        return (true, null);
                    }

                    // Throw exception for other non-success codes
                    var errorMsg = $"Failed to sync loyalty transaction. Status: {response.StatusCode}, Error: {responseContent}";
                    Logger.Error(errorMsg);
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                string cloudId = null;
                // No path below returns false: a body error code throws instead, so every normal
                // return here reports true.
                bool success = true; // Default to success since the HTTP status wasn't an error

                // An empty 2xx body returns success with a null cloudId.
                if (!string.IsNullOrEmpty(responseContent))
                {
                    var cloudResponse = JsonConvert.DeserializeObject<CloudLoyaltyTransactionResponse>(responseContent);

                    // Handle error even in 200 OK
                    if (cloudResponse?.Code != null && cloudResponse.Code != "0")
                    {
                        Logger.Error($"API returned success HTTP status but error code in body: {cloudResponse.Code}, Message: {cloudResponse.Message}");
                        success = false;
                        throw new Exception($"API returned error code {cloudResponse.Code}: {cloudResponse.Message}");
                    }

                    // Extract ID based on transaction type
                    if (cloudResponse?.Data?.Id != null)
                    {
                        // A returned Data.Id wins for both transaction types.
                        cloudId = cloudResponse.Data.Id;
                    }
                    else if (model.Type == 1)
                    {
                        // For earning transactions, use the accountId if no transaction ID is returned
                        // This is based on the experience that the API doesn't always return a specific ID
                        // but still successfully processes the transaction
                        cloudId = model.AccountId;
                        // The member's account ID, not a transaction ID, becomes the cloud ID;
                        // e.g. AccountId "A17" returns cloudId "A17".
                        Logger.Info($"Using accountId as cloudId for earning transaction: {cloudId}");
                    }
                    else if (model.Type == 2 && cloudResponse?.Data != null)
                    {
                        // For redemption transactions, the response structure is different
                        // Try to extract the redemptionId from the response
                        try
                        {
                            // The body is parsed again as dynamic to reach data.redemptionId,
                            // which the typed response does not expose. This is tried only when
                            // Data is non-null and Id is null.
                            dynamic redemptionResponse = JsonConvert.DeserializeObject(responseContent);
                            if (redemptionResponse?.data?.redemptionId != null)
                            {
                                cloudId = redemptionResponse.data.redemptionId.ToString();
                                Logger.Info($"Extracted redemptionId from redemption response: {cloudId}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Parse errors here are swallowed, so the sync still returns success
                            // with a null cloudId.
                            Logger.Error($"Failed to extract redemptionId from response: {ex.Message}");
                            // Continue without a cloudId
                        }
                    }
                }

                Logger.Info($"Successfully synced loyalty transaction. Cloud ID: {cloudId ?? "Not provided"}");
                return (success, cloudId);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Returns true only for a 2xx response. Disabled sync, any non-2xx status such as 404, and
        /// exceptions all give false, so the caller cannot tell a missing customer from a failed
        /// call.
        /// </summary>
        public async Task<bool> CustomerExistsInCloud(string customerId)
        {
            try
            {
                if (_cloudSettings?.CloudSyncEnabled != true || !_cloudSettings.IsComponentEnabled("loyalty"))
                {
                    return false;
                }

                string BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];

                // Check if customer exists in cloud
                string url = $"{BaseUrl}/loyalty/customer/{customerId}";
                
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);

                var response = await _httpClient.SendAsync(request);
                // Only the status matters here; the body is never read.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                return false;
            }
        }
        
        /// <summary>
        /// Fetches the reward list for the settings' merchant and store, not the model's, and
        /// returns the id of the first entry in data.list. It never throws: on a non-2xx status, an
        /// empty list or any exception it returns a fixed marker string, and SyncAsync posts that
        /// string as rewardId.
        /// </summary>
        private async Task<string> GetDefaultRewardId()
        {
            try
            {
                string BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];

                // Get list of available rewards for this store/merchant
                string url = $"{BaseUrl}/loyalty/reward/merchant/{_cloudSettings.MerchantId}/store/{_cloudSettings.StoreId}";
                
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);

                var response = await _httpClient.SendAsync(request);
                var responseContent = await response.Content.ReadAsStringAsync();
                
                if (response.IsSuccessStatusCode)
                {
                    dynamic rewardResponse = JsonConvert.DeserializeObject(responseContent);
                    // The Count check keeps the [0] index from running on an empty list.
                    if (rewardResponse?.data?.list != null && rewardResponse.data.list.Count > 0)
                    {
                        // Use the first available reward
                        string rewardId = rewardResponse.data.list[0].id.ToString();
                        Logger.Info($"Found default reward ID: {rewardId}");
                        return rewardId;
                    }
                }
                
                // If we couldn't find a reward, return a placeholder (this will still need cloud-side configuration)
                Logger.Error("Could not find a default reward ID. Using a placeholder.");
                // Reached for a non-2xx status as well as for a missing or empty data.list.
                return "DEFAULT_REWARD_ID_NOT_FOUND";
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Logger.Error($"Error getting default reward ID: {ex.Message}");
                // A different marker from the one above, so logs and payloads show whether the
                // lookup threw or merely found nothing.
                return "ERROR_GETTING_REWARD_ID";
            }
        }
    }
} 
