/*
 * Sends a loyalty rule to the cloud loyalty/rule endpoint as a create, update or delete and
 * returns the cloud id from the reply. SyncAsync takes the base URL from the cloud_base_url app
 * setting, maps the operation to POST, PUT or DELETE, and adds bearer and merchant headers from
 * the base class's settings. It sends the model as JSON except on delete. A 409 counts as success
 * with no id, while other non-2xx replies are logged and rethrown.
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
    public class LoyaltyRuleCloudClient : BaseCloudClient<LoyaltyRules, CloudLoyaltyRuleModel>
    {
        public LoyaltyRuleCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null) 
            : base(httpClient, cloudSettings)
        {
        }

        public override async Task<(bool success, string cloudId)> SyncAsync(string entityId, CloudLoyaltyRuleModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                var BaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/loyalty/rule";
                
                // Update and Delete append an id. Delete sends no body.
                if (operation == SyncOperation.Update || operation == SyncOperation.Delete)
                {
                    // Use model.Id if available, otherwise fall back to entityId
                    var idForUrl = model?.Id ?? entityId;
                    // With a null Id and entityId 3, an Update targets .../loyalty/rule/3; Create
                    // keeps the bare collection URL.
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
                    uServe.Utils.Logger.Info($"LoyaltyRule sync with idempotency key: {idempotencyKey}");
                }

                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                // This is read before the status check so a failure body can be logged and
                // included in the thrown message.
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        uServe.Utils.Logger.Info("Received 409 Conflict, treating as success");
                        // A conflict returns success with a null cloud id, including for Create.
                        return (true, null);
                    }
                    uServe.Utils.Logger.Info($"Failed to sync loyalty rule {model.Name} with operation {operation}. Status: {response.StatusCode}, Error: {responseContent}");
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // Delete needs no reply parsing, so it returns before the body is deserialised.
                if (operation == SyncOperation.Delete)
                {
                    return (true, null);
                }

                // Extract cloud ID from response for Create operations
                string cloudId = null;
                if (!string.IsNullOrEmpty(responseContent))
                {
                    LoyaltyRuleCloudResponse cloudResponse = JsonConvert.DeserializeObject<LoyaltyRuleCloudResponse>(responseContent);
                    // Only Data.Id is read from the body; Code and Message are not examined, so a
                    // 2xx reply counts as success whatever Code says.
                    if (cloudResponse?.Data?.Id != null)
                    {
                        cloudId = cloudResponse.Data.Id;
                    }
                }
                // cloudId stays null when the body is empty or lacks Data.Id, and the log then
                // shows Not provided.
                uServe.Utils.Logger.Info($"Successfully synced loyalty rule {model.Name} with operation {operation}. Cloud ID: {cloudId ?? "Not provided"}");
                return (true, cloudId);
            }
            catch (Exception ex)
            {
                uServe.Utils.Logger.Exception(ex);
                // A bare throw rethrows the same exception with its stack trace, so the caller
                // still sees the failure after it is logged.
                throw;
            }
        }
    }

    /// <summary>
    /// This is the reply envelope. Of its fields only Data is read here; it reuses the rule model,
    /// and its Id gives the cloud id.
    /// </summary>
    public class LoyaltyRuleCloudResponse
    {
        public string Message { get; set; }
        public string Code { get; set; }
        public CloudLoyaltyRuleModel Data { get; set; }
    }
}
