/*
 * Sends one order to the cloud API as a create, update or delete request and reports success along
 * with any id the service returned. The operation chooses both the HTTP verb and whether an id
 * goes into the URL. Bearer token, merchant and store headers come from the settings held by
 * BaseCloudClient. An idempotency key is added only when one is supplied. Any failure is logged
 * and rethrown to the caller, except a 409 Conflict, which counts as success.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Models;

namespace ralnoTia.Sync.Clients
{
    public class OrderCloudClient : BaseCloudClient<OrderLists, OrderCloudModel>
    {
        public OrderCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
            : base(httpClient, cloudSettings)
        {
        }

        public override async Task<(bool success, string cloudId)> SyncAsync(string entityId, OrderCloudModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                // Construct API endpoint from configuration
                string BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];
                // The base URL is read from app settings on every call, so a changed value takes
                // effect on the next sync without rebuilding the client.
                string url = BaseUrl + "/NewOrder/Orders";

                // Build URL with ID for update/delete operations
                if (operation != SyncOperation.Create)
                {
                    // The id is chosen in this order: the model's CloudId, then its Id, then the
                    // entityId argument. For example, an empty CloudId with Id "A7" gives
                    // ".../NewOrder/Orders/A7".
                    string idForUrl = !string.IsNullOrEmpty(model.CloudId) ? model.CloudId :
                                      !string.IsNullOrEmpty(model.Id) ? model.Id : entityId;
                    url = $"{url}/{idForUrl}";
                }

                // Get appropriate HTTP method
                HttpMethod method;
                // Any operation other than the three listed throws an ArgumentException, which the
                // catch below logs and rethrows.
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
                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);
                request.Headers.Add("store-id", _cloudSettings.StoreId);

                // Add idempotency key if provided
                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    Logger.Info($"Order sync with idempotency key: {idempotencyKey}");
                }
                             

                // Add content for create and update operations
                if (operation != SyncOperation.Delete)
                {
                    // Only Create and Update get a JSON body; a Delete request carries none.
                    string json = JsonConvert.SerializeObject(model);
                    Logger.Info($"Order sync request to {url}: {json}");
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                // Send request
                var response = await _httpClient.SendAsync(request);

                // Handle response
                string responseContent = await response.Content.ReadAsStringAsync();
                Logger.Info($"Order sync response: {response.StatusCode} - {responseContent}");

                // A status code outside the 2xx range ends here, either as a conflict success or
                // as an exception.
                if (!response.IsSuccessStatusCode)
                {
                    // Special handling for conflict - treat as success but log the issue
                    if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        Logger.Info("Received 409 Conflict, treating as success");
                        // A conflict returns a null cloudId even for Create, so the caller gets no
                        // new id from it.
                        return (true, null);
                    }

                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // For delete operations, just return success
                if (operation == SyncOperation.Delete)
                    return (true, null);

                // For create/update operations, extract cloud ID from response
                var cloudResponse = JsonConvert.DeserializeObject<dynamic>(responseContent);
                // The null-conditional chain yields null when the body has no data.id. A body of
                // {"data":{"id":42}} yields "42".
                var cloudId = cloudResponse?.data?.id?.ToString();

                return (true, cloudId);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
