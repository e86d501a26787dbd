/*
 * Pushes local gift card and gift card transaction changes to a cloud REST API and returns the id
 * the cloud assigned. BaseCloudClient holds the shared HttpClient, the cloud settings that supply
 * the bearer token and merchant id, and a helper that adds an Idempotency-Key header. Each
 * concrete client builds a URL from the cloud_base_url app setting, maps the SyncOperation to
 * POST, PUT or DELETE, and sends the model as JSON. It then reads the id out of the body using the
 * response classes defined beside it. A 409 Conflict counts as success with no id, other
 * non-success statuses throw, and each exception is logged and rethrown.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using Newtonsoft.Json;
using System.Text;
using System.Configuration;
using ralnoTia.Entity.Common;
using uServe.Utils;

namespace ralnoTia.Sync.Clients
{
    /// <summary>
    /// TEntity must implement ISyncEntity and TCloudModel must be a reference type; subclasses fix
    /// both and supply the SyncAsync body.
    /// </summary>
    public abstract class BaseCloudClient<TEntity, TCloudModel> : ICloudSyncClient<TEntity, TCloudModel>
        where TEntity : ISyncEntity
        where TCloudModel : class
    {
        protected readonly HttpClient _httpClient;
        /// <summary>
        /// Read on every request for the Authorization bearer token and the merchant-id header.
        /// </summary>
        protected readonly SystemCloudSettings _cloudSettings;

        protected BaseCloudClient(HttpClient httpClient, SystemCloudSettings cloudSettings)
        {
            // A null client is replaced by a new HttpClient owned by this instance; a null
            // settings object is filled from the first SystemCloudSettings row read through
            // MySqlORM, so building a client without settings queries the database.
            _httpClient = httpClient ?? new HttpClient();
            _cloudSettings = cloudSettings ?? MySqlORM.DB.Select<SystemCloudSettings>().First();
        }
 

        /// <summary>
        /// Implementations in this file return (true, cloudId) on success, where cloudId may be
        /// null, and report failure by throwing rather than returning false.
        /// </summary>
        public abstract Task<(bool success, string cloudId)> SyncAsync(
            string entityId,
            TCloudModel model,
            SyncOperation operation,
            string idempotencyKey = null);

        /// <summary>
        /// Helper method to add idempotency key to request
        /// </summary>
        protected void AddIdempotencyKey(HttpRequestMessage request, string idempotencyKey)
        {
            // Null or empty keys add no header, so callers may pass the optional argument through
            // without checking it.
            if (!string.IsNullOrEmpty(idempotencyKey))
            {
                request.Headers.Add("Idempotency-Key", idempotencyKey);
                uServe.Utils.Logger.Info($"Added idempotency key {idempotencyKey} to request");
            }
        }
    }

    /// <summary>
    /// Cloud client for gift cards
    /// </summary>
    public class GiftCardCloudClient : BaseCloudClient<Entity.Common.GiftCards, GiftCardCloudModel>
    {
        /// <summary>
        /// Both arguments are optional; omitted ones fall back as described in the base
        /// constructor.
        /// </summary>
        public GiftCardCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
            : base(httpClient, cloudSettings)
        {
        }

        public override async Task<(bool success, string cloudId)> SyncAsync(
            string entityId,
            GiftCardCloudModel model,
            SyncOperation operation,
            string idempotencyKey = null)
        {
            try
            {

                // The base URL is read from app config on every call; for Create the target is
                // just the base followed by /giftcards.
                string BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/giftcards";
                
                // For update/delete, append ID to URL
                if (operation != SyncOperation.Create)
                {
                    // Use CloudId if available, otherwise fall back to entityId
                    var idForUrl = model.CloudId ?? entityId;
                    // Example: Update with CloudId null and entityId "17" targets
                    // {base}/giftcards/17; with CloudId "abc" it targets {base}/giftcards/abc.
                    url = $"{url}/{idForUrl}";
                }

                HttpMethod method;

                // Only Create, Update and Delete map to a verb; any other value throws before a
                // request is built, and the catch below logs and rethrows it.
                switch (operation)
                {
                    case SyncOperation.Create:
                        method = HttpMethod.Post;
                        break;
                    case SyncOperation.Update:
                        method = HttpMethod.Put;
                        break;
                    case SyncOperation.Delete:
                        method = HttpMethod.Delete;
                        break;
                    default:
                        throw new ArgumentException($"Unsupported operation: {operation}");
                }

                var request = new HttpRequestMessage(method, url);
                // Both headers come from the settings resolved in the constructor and are sent
                // with every verb.
                request.Headers.Add("Authorization", "Bearer " + _cloudSettings.AccessToken);
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);
                
                // Add idempotency key when provided
                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    // AddIdempotencyKey checks for emptiness again and logs too, so a keyed
                    // request writes two log lines.
                    AddIdempotencyKey(request, idempotencyKey);
                    uServe.Utils.Logger.Info($"GiftCard sync with idempotency key: {idempotencyKey}");
                }
                
                // Delete sends no body; Create and Update send the whole model as UTF-8 JSON.
                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                // The body is read before the status check so it can go into the failure log and
                // exception message.
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    // Handle idempotency conflict (409) as success
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        uServe.Utils.Logger.Info($"Received 409 Conflict, treating as success");
                        // A 409 returns success with a null cloud id, so the caller must keep any
                        // id it already holds.
                        return (true, null);
                    } 
                    uServe.Utils.Logger.Info($"Failed to sync gift card {model.CardNumber} with operation {operation}. Status: {response.StatusCode}, Error: {responseContent}");
                        
                    // Any other non-success status throws; the catch below logs it again and
                    // rethrows to the caller.
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                if (operation == SyncOperation.Delete)
                {
                    // Delete returns before the body is parsed, so a delete result never carries
                    // an id.
                    return (true, null);
                }

                // Extract cloud ID from response  
                string cloudId = null;
                if (!string.IsNullOrEmpty(responseContent))
                {
                    var cloudResponse = JsonConvert.DeserializeObject<GiftCardCloudResponse>(responseContent);
                    // Prefers Data.Result.Id unless it is null or the string "0", then falls back
                    // to the numeric Data.Id when nonzero. Example:
                    // {"Data":{"Result":{"Id":"0"},"Id":42}} yields "42"; a body with neither
                    // yields null.
                    if (cloudResponse?.Data?.Result != null && cloudResponse.Data.Result.Id != null && cloudResponse.Data.Result.Id != "0")
                    {
                        cloudId = cloudResponse.Data.Result.Id.ToString();
                    }
                    else if (cloudResponse?.Data != null && cloudResponse.Data.Id != 0)
                        cloudId = cloudResponse.Data.Id.ToString();
                }

                uServe.Utils.Logger.Info($"Successfully synced gift card {model.CardNumber} with operation {operation}. Cloud ID: {cloudId ?? "Not provided"}");
                
                // Success can still carry a null id when the body was empty or held no usable id.
                return (true, cloudId);
            }
            catch (Exception ex)
            {
                // Exceptions from config, serialization, transport or the status check are logged
                // here and rethrown with their original stack.
                uServe.Utils.Logger.Exception(ex);
                throw;
            }
        }
    }

    /// <summary>
    /// Response model for gift card cloud operations
    /// </summary>
    public class GiftCardCloudResponse
    {
        public string Message { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Only Data is read by SyncAsync; Newtonsoft matches property names case-insensitively by
        /// default, so lowercase JSON keys also bind.
        /// </summary>
        public CloudResponseData Data { get; set; }
    }
    /// <summary>
    /// Carries the two places an id can arrive: nested Result.Id as a string, or the top-level Id
    /// as an int, where 0 is treated as absent.
    /// </summary>
    public class CloudResponseData
    {
        public CloudResult Result { get; set; } 
        public int Id { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsCompletedSuccessfully { get; set; }
    }
    public class CloudResult
    {
        public string Id { get; set; }
    }
    /// <summary>
    /// Cloud client for gift card transactions
    /// </summary>
    public class GiftCardTransactionCloudClient : BaseCloudClient<GiftCardHistories, GiftCardTransactionCloudModel>
    {
        public GiftCardTransactionCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
            : base(httpClient, cloudSettings)
        {
        }

        public override async Task<(bool success, string cloudId)> SyncAsync(
            string entityId,
            GiftCardTransactionCloudModel model,
            SyncOperation operation,
            string idempotencyKey = null)
        {
            try
            {
                // For transactions, we need the gift card ID
                if (string.IsNullOrEmpty(model.GiftCardId))
                {
                    // A transaction URL is nested under its gift card, so an empty GiftCardId
                    // throws before any request; the catch logs and rethrows it.
                    throw new ArgumentException("GiftCardId is required for transaction sync");
                }

                string BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];
                // Example: GiftCardId "55", Update, CloudId null and entityId "9" give
                // {base}/GiftCards/55/Transactions/9.
                var url = $"{BaseUrl}/GiftCards/{model.GiftCardId}/Transactions";

                // For update/delete, append transaction ID
                if (operation != SyncOperation.Create)
                {
                    // Use CloudId if available, otherwise fall back to entityId
                    var idForUrl = model.CloudId ?? entityId;
                    url = $"{url}/{idForUrl}";
                }

                HttpMethod method;

                switch (operation)
                {
                    case SyncOperation.Create:
                        method = HttpMethod.Post;
                        break;
                    case SyncOperation.Update:
                        method = HttpMethod.Put;
                        break;
                    case SyncOperation.Delete:
                        method = HttpMethod.Delete;
                        break;
                    default:
                        throw new ArgumentException($"Unsupported operation: {operation}");
                }

                var request = new HttpRequestMessage(method, url);
                request.Headers.Add("Authorization", "Bearer " + _cloudSettings.AccessToken);
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);
                
                // Add idempotency key when provided
                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    uServe.Utils.Logger.Info($"GiftCardTransaction sync with idempotency key: {idempotencyKey}");
                }
                
                // As in the gift card client, only Create and Update carry a JSON body.
                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    // Handle idempotency conflict (409) as success
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        uServe.Utils.Logger.Info($"Received 409 Conflict, treating as success");
                        return (true, null);
                    }

                    // The same text is logged together with its length and then used as the
                    // exception message.
                    var errorMsg = $"API returned {response.StatusCode}: {responseContent}";
                    uServe.Utils.Logger.Info($"Failed to sync transaction {entityId} for gift card {model.GiftCardId}. Error length: {errorMsg.Length}, Content: {errorMsg}");
                    throw new Exception(errorMsg);
                }

                // Extract cloud ID from response  
                string cloudId = null;
                // Unlike the gift card client, Delete does not return early here, so a Delete
                // response with a body can still yield an id by the same rules as Create.
                if (!string.IsNullOrEmpty(responseContent))
                {
                    var cloudResponse = JsonConvert.DeserializeObject<GiftCardTransactionCloudResponse>(responseContent);
                    if (cloudResponse?.Data?.Result != null && cloudResponse.Data.Result.Id != null && cloudResponse.Data.Result.Id != "0")
                    {
                        cloudId = cloudResponse.Data.Result.Id.ToString();
                    }
                    else if (cloudResponse?.Data != null && cloudResponse.Data.Id != 0)
                        cloudId = cloudResponse.Data.Id.ToString();
                }


                uServe.Utils.Logger.Info($"Successfully synced transaction {entityId} with operation {operation}. Cloud ID: {cloudId ?? "N/A"}"); 
                return (true, cloudId);
            }
            catch (Exception ex)
            {
                uServe.Utils.Logger.Exception(ex);
                throw;
            }
        }
    }

    /// <summary>
    /// Response model for gift card transaction cloud operations
    /// </summary>
    public class GiftCardTransactionCloudResponse
    {
        public string Message { get; set; }
        public string Code { get; set; }
        public TransactionCloudResponseData Data { get; set; }
    }

    /// <summary>
    /// Mirrors CloudResponseData so transaction bodies parse under the same id rules.
    /// </summary>
    public class TransactionCloudResponseData
    {
        public TransactionCloudResult Result { get; set; }
        public int Id { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsCompletedSuccessfully { get; set; }
    }
     

    /// <summary>
    /// Response model for transaction cloud operations
    /// </summary>
    public class TransactionCloudResult
    {
        public string Id { get; set; }
    }
     
}
