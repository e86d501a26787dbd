/*
 * Sends a loyalty reward to the cloud loyalty/reward endpoint as a create, update or delete and
 * returns the cloud id from the reply. SyncAsync takes the base URL from the cloud_base_url app
 * setting and chooses POST, PUT or DELETE from the operation. It authorises with the bearer token
 * and merchant id held in the base class's settings, and sends the model as JSON except on delete.
 * The reply is checked first by HTTP status, where 409 counts as success with no id, and then by
 * the body's Code. Anything else is logged and rethrown.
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
    public class LoyaltyRewardCloudClient : BaseCloudClient<LoyaltyRules, CloudLoyaltyRewardModel>
    {
        public LoyaltyRewardCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null) 
            : base(httpClient, cloudSettings)
        {
        }

        public override async Task<(bool success, string cloudId)> SyncAsync(string entityId, CloudLoyaltyRewardModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                var BaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/loyalty/reward";
                
                // Update and Delete append the record id to the URL.
                if (operation == SyncOperation.Update || operation == SyncOperation.Delete)
                {
                    // Use model.Id if available, otherwise fall back to entityId
                    var idForUrl = model.Id ?? entityId;
                    // With Id "r-5", the Update request goes to .../loyalty/reward/r-5; with a
                    // null Id it uses entityId instead.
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
                
                // A blank key skips both the header helper and the log line; a non-empty key is
                // handed to the base class's AddIdempotencyKey.
                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    uServe.Utils.Logger.Info($"LoyaltyReward sync with idempotency key: {idempotencyKey}");
                }

                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                // This is read before the status check so the failure text can be logged and
                // carried in the exception.
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        uServe.Utils.Logger.Info("Received 409 Conflict, treating as success");
                        // A conflict is reported as success with a null cloud id, even for Create.
                        return (true, null);
                    }
                    uServe.Utils.Logger.Info($"Failed to sync loyalty reward with operation {operation}. Status: {response.StatusCode}, Error: {responseContent}");
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // Delete returns here without parsing the reply body.
                if (operation == SyncOperation.Delete)
                {
                    return (true, null);
                }

                // Extract cloud ID from response for Create operations
                string cloudId = null;
                if (!string.IsNullOrEmpty(responseContent))
                {
                    LoyaltyRewardCloudResponse cloudResponse = JsonConvert.DeserializeObject<LoyaltyRewardCloudResponse>(responseContent);
                    // A 2xx reply can still carry a failing Code; anything but null or "0" throws
                    // here, before any cloud id is taken.
                    if (cloudResponse?.Code != null && cloudResponse.Code != "0")
                    {
                        uServe.Utils.Logger.Error($"API returned success HTTP status but error code in body: {cloudResponse.Code}, Message: {cloudResponse.Message}");
                        throw new Exception($"API returned error code {cloudResponse.Code}: {cloudResponse.Message}");
                    }
                    if (cloudResponse?.Data?.Id != null)
                    {
                        cloudId = cloudResponse.Data.Id;
                    }
                }
                uServe.Utils.Logger.Info($"Successfully synced loyalty reward with operation {operation}. Cloud ID: {cloudId ?? "Not provided"}");
                // Reaching this line means success; cloudId is null if the body was empty or had
                // no Data.Id.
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
    /// Shape of the reward response body; Code "0" or null means success, and Data.Id is the cloud id.
    /// </summary>
    public class LoyaltyRewardCloudResponse
    {
        public string Message { get; set; }
        public string Code { get; set; }
        public CloudLoyaltyRewardModel Data { get; set; }
    }
}
