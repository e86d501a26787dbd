using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Models;

namespace ralnoTia.Sync.Clients
{
    /// <summary>
    /// Cloud client for system entities. Every operation goes to the single SystemEntity endpoint,
    /// and the caller's entity type only fixes the generic base.
    /// </summary>
    public class SystemEntityCloudClient<TEntity> : BaseCloudClient<TEntity, SystemEntityCloudModel>
        where TEntity : Entity.Sync.BaseEntity
    {
        public SystemEntityCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
            : base(httpClient, cloudSettings)
        {
        }

        /// <summary>
        /// Returns (true, cloudId) on success or conflict. cloudId is null for deletes, conflicts
        /// and bodies with no data.id. Any other failure is logged and rethrown.
        /// </summary>
        public override async Task<(bool success, string cloudId)> SyncAsync(string entityId, SystemEntityCloudModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                // Get base URL from configuration
                string BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];

                // Correct endpoint for system entities
                string url = BaseUrl + "/System/SystemEntity";

                // If we're creating a new entity and don't have an ID, generate one
                if (operation == SyncOperation.Create && string.IsNullOrEmpty(model.Id))
                {
                    // A create with no local Id is sent with a placeholder of the form "temp_"
                    // plus a new GUID. This changes the caller's model object.
                    model.Id = $"temp_{Guid.NewGuid()}";
                }

                // For update/delete operations, ensure we have a proper ID to use in URL
                if (operation == SyncOperation.Delete || operation == SyncOperation.Update)
                {
                    // Prefers the cloud's id, then the model's own Id, then the entityId argument.
                    // On an update after a create this can pick the "temp_" placeholder.
                    string idForUrl = !string.IsNullOrEmpty(model.CloudId) ? model.CloudId :
                                      !string.IsNullOrEmpty(model.Id) ? model.Id : entityId;

                    if (!string.IsNullOrEmpty(idForUrl))
                    {
                        url = $"{url}/{idForUrl}";
                    }
                    else
                    {
                        // The check stops a PUT or DELETE from hitting the collection URL with no
                        // id.
                        throw new Exception("Cannot perform update or delete: No valid ID found");
                    }
                }

                // Get appropriate HTTP method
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

                // Create request
                var request = new HttpRequestMessage(method, url);

                // Add authorization header
                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                // These header names are capitalised here, but OrderCloudClient sends them in
                // lower case. HTTP header names are case-insensitive.
                request.Headers.Add("Merchant-Id", _cloudSettings.MerchantId);
                request.Headers.Add("Store-Id", _cloudSettings.StoreId);

                // Add idempotency key if provided
                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    Logger.Info($"SystemEntity sync with idempotency key: {idempotencyKey}");
                }

                // Add content for create and update operations
                if (operation != SyncOperation.Delete)
                {
                    // The whole model is serialised as the request body; only the URL goes to
                    // the log.
                    string jsonContent = JsonConvert.SerializeObject(model);
                    Logger.Info($"API Request to {url}");
                    request.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                }

                // Send the request
                var response = await _httpClient.SendAsync(request);

                // Handle the response
                string responseContent = await response.Content.ReadAsStringAsync();
                // The response body is read before the status check, so error text can go into the
                // log and the exception.
                Logger.Info($"API Response: {response.StatusCode} - {responseContent}");

                if (!response.IsSuccessStatusCode)
                {
                    // Special handling for conflict - treat as success but log the issue
                    if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        Logger.Info("Received 409 Conflict, treating as success");
                        // A 409 returns a null cloudId even on a create. The caller then has no
                        // cloud id to store from this reply.
                        return (true, null);
                    }

                    // Non-conflict failures throw here. The catch below logs them and rethrows
                    // with the stack intact.
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // For delete operations, just return success
                if (operation == SyncOperation.Delete)
                {
                    return (true, null);
                }

                // For create/update operations, extract cloud ID from response
                string cloudId = null;
                // An empty success body, such as a 204, skips parsing and yields a null cloudId.
                if (!string.IsNullOrEmpty(responseContent))
                {
                    var cloudResponse = JsonConvert.DeserializeObject<dynamic>(responseContent);
                    // The null-conditional chain returns null when the body has no "data" object
                    // or no "id", rather than throwing.
                    if (cloudResponse?.data?.id != null)
                    {
                        cloudId = cloudResponse.data.id.ToString();
                    }
                }

                return (true, cloudId);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw;
            }
        }
    }
}
