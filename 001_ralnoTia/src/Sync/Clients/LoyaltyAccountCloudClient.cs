/*
 * Sends a loyalty account to the cloud loyalty/account endpoint as a create, update or delete and
 * returns the cloud id from the reply. SyncAsync builds the URL from the cloud_base_url app
 * setting and maps the operation to POST, PUT or DELETE. It authorises with the bearer token and
 * merchant id from the base class's cloud settings, and sends the model as JSON except on delete.
 * Success is judged twice: first by HTTP status, where 409 counts as success with no id, then by
 * the Code field of LoyaltyAccountCloudResponse. Failures are logged and rethrown, so callers see
 * the exception rather than a false flag.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Models;

namespace ralnoTia.Sync.Clients
{
    public class LoyaltyAccountCloudClient : BaseCloudClient<LoyaltyCustomers, CloudLoyaltyAccountModel>
    {
        public LoyaltyAccountCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null) 
            : base(httpClient, cloudSettings)
        {
        }

        public override async Task<(bool success, string cloudId)> SyncAsync(string entityId, CloudLoyaltyAccountModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                var BaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/loyalty/account";
                
                // Update and Delete append an id; Create uses the bare collection URL.
                if (operation == SyncOperation.Update || operation == SyncOperation.Delete)
                {
                    // Use model.Id if available, otherwise fall back to entityId
                    var idForUrl = model?.Id ?? entityId;
                    // For an Update with a null Id and entityId 17, the request goes to
                    // .../loyalty/account/17.
                    url += $"/{idForUrl}";
                }

                var method = operation switch
                {
                    SyncOperation.Create => HttpMethod.Post,
                    SyncOperation.Update => HttpMethod.Put,
                    SyncOperation.Delete => HttpMethod.Delete,
                    _ => throw new ArgumentException($"Unsupported operation: {operation}")
                };

                var request = new HttpRequestMessage(method, url);
                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);

                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    uServe.Utils.Logger.Info($"Using idempotency key: {idempotencyKey}");
                }

                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                // This is read before the status check so the error body can be logged and put in
                // the exception message.
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        uServe.Utils.Logger.Info("Received 409 Conflict, treating as success");
                        // A conflict returns success with a null cloud id, even on Create, so this
                        // path gives the caller no id to store.
                        return (true, null);
                    }
                    uServe.Utils.Logger.Info($"Failed to sync loyalty account. Status: {response.StatusCode}, Error: {responseContent}");
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // Delete replies carry nothing to parse, so the method returns before the body is
                // read.
                if (operation == SyncOperation.Delete)
                {
                    return (true, null);
                }

                // Extract cloud ID from response for Create operations
                string cloudId = null;
                // An empty body is not an error: the call succeeds with a null cloud id.
                if (!string.IsNullOrEmpty(responseContent))
                {
                    LoyaltyAccountCloudResponse cloudResponse = JsonConvert.DeserializeObject<LoyaltyAccountCloudResponse>(responseContent);
                    
                    // Check for API error code even with success HTTP status
                    if (cloudResponse?.Code != null && cloudResponse.Code != "0")
                    {
                        uServe.Utils.Logger.Error($"API returned success HTTP status but error code in body: {cloudResponse.Code}, Message: {cloudResponse.Message}");
                        throw new Exception($"API returned error code {cloudResponse.Code}: {cloudResponse.Message}");
                    }
                    
                    // Data.Id is taken as the cloud id for both Create and Update; when it is
                    // absent, the success log shows Not provided.
                    if (cloudResponse?.Data?.Id != null)
                    {
                        cloudId = cloudResponse.Data.Id;
                    }
                }
                uServe.Utils.Logger.Info($"Successfully synced loyalty account. Cloud ID: {cloudId ?? "Not provided"}");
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
    /// This is the reply envelope. Code is compared against "0", Message is used only in error
    /// text, and Data reuses the account model so its Id becomes the cloud id.
    /// </summary>
    public class LoyaltyAccountCloudResponse
    {
        public string Message { get; set; }
        public string Code { get; set; }
        public CloudLoyaltyAccountModel Data { get; set; }
    }
}
