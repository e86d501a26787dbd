/*
 * Sends a loyalty customer to the cloud loyalty/customer endpoint as a create, update or delete
 * and returns the id the cloud assigns. Before any request, SyncAsync checks the shared cloud
 * settings; if they are absent, sync is off or the loyalty component is not enabled, it returns
 * false without calling the API. Otherwise it builds the URL from the cloud_base_url app setting,
 * maps the operation to a verb and adds bearer and merchant headers. It sends the model as JSON
 * except on delete, then checks both the HTTP status and the Code in the reply body. Errors are
 * logged and rethrown.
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
    public class LoyaltyCustomerCloudClient : BaseCloudClient<LoyaltyCustomers, CloudLoyaltyCustomerModel>
    {
        public LoyaltyCustomerCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null) 
            : base(httpClient, cloudSettings)
        {
        }

        public override async Task<(bool success, string cloudId)> SyncAsync(string entityId, CloudLoyaltyCustomerModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                uServe.Utils.Logger.Info($"Starting loyalty customer sync for customer ID {entityId}, operation: {operation}");
                
                // This is the one path in the method that returns a false success flag; every
                // failure after it throws instead. The null test comes first so the header lines
                // below can read _cloudSettings.
                if (_cloudSettings == null || !_cloudSettings.CloudSyncEnabled || !_cloudSettings.IsComponentEnabled("loyalty"))
                {
                    uServe.Utils.Logger.Error("Cloud sync is disabled or loyalty component is not enabled");
                    return (false, null);
                }

                var BaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/loyalty/customer";
                
                // Update and Delete get an id in the path.
                if (operation == SyncOperation.Update || operation == SyncOperation.Delete)
                {
                    // Use model.Id if available, otherwise fall back to entityId
                    var idForUrl = model?.Id ?? entityId;
                    // For a Delete with a null Id and entityId 8, the path becomes
                    // .../loyalty/customer/8.
                    url += $"/{idForUrl}";
		    uServe.Utils.Logger.Info($"{operation.ToString().ToUpper()} operation - URL: {url}, ID: {idForUrl}");
                }
                else
                {
                    uServe.Utils.Logger.Info($"CREATE operation - URL: {url}");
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

                uServe.Utils.Logger.Info($"Sending {method} request to {url}");
                
                var response = await _httpClient.SendAsync(request);
                // This is read before the status check so a failure body can be logged and
                // included in the exception.
                var responseContent = await response.Content.ReadAsStringAsync();

                uServe.Utils.Logger.Info($"API response status: {(int)response.StatusCode} {response.StatusCode}");
                
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        uServe.Utils.Logger.Info("Received 409 Conflict, treating as success");
                        // A 409 yields success with no cloud id, including on Create.
                        return (true, null);
                    }
                    uServe.Utils.Logger.Error($"Failed to sync loyalty customer. Status: {response.StatusCode}, Error: {responseContent}");
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                if (operation == SyncOperation.Delete)
                {
                    return (true, null);
                }

                // Extract cloud ID from response for Create/Update operations
                string cloudId = null;
                // The success flag changes only on the path that throws straight after, so the
                // flag returned below is true whenever the method gets there.
                bool success = true;
                if (!string.IsNullOrEmpty(responseContent))
                {
                    // A Code other than null or "0" counts as failure even with a 2xx status; for
                    // example, Code "12" throws with the body's Message.
                    LoyaltyCustomerCloudResponse cloudResponse = JsonConvert.DeserializeObject<LoyaltyCustomerCloudResponse>(responseContent);
                    
                    // Check for API error code even with success HTTP status
                    if (cloudResponse?.Code != null && cloudResponse.Code != "0")
                    {
                        uServe.Utils.Logger.Error($"API returned success HTTP status but error code in body: {cloudResponse.Code}, Message: {cloudResponse.Message}");
                        success = false;
                        throw new Exception($"API returned error code {cloudResponse.Code}: {cloudResponse.Message}");
                    }
                    
                    // Data.Id becomes the cloud id for Create and Update alike; an empty body or
                    // missing Data returns success with a null id.
                    if (cloudResponse?.Data?.Id != null)
                    {
                        cloudId = cloudResponse.Data.Id;
                    }
                }

                uServe.Utils.Logger.Info($"Successfully synced loyalty customer. Cloud ID: {cloudId ?? "Not provided"}");
                return (success, cloudId);
            }
            catch (Exception ex)
            {
                uServe.Utils.Logger.Exception(ex);
                throw;
            }
        }
    }

    /// <summary>
    /// This is the reply envelope read by the parse step. Code and Message describe the outcome,
    /// and Data reuses the customer model so its Id is the cloud id.
    /// </summary>
    public class LoyaltyCustomerCloudResponse
    {
        public string Message { get; set; }
        public string Code { get; set; }
        public CloudLoyaltyCustomerModel Data { get; set; }
    }
}
