/*
 * Sends an order void record to the cloud API at NewOrder/OrderVoid, mapping Create, Update and
 * Delete to POST, PUT and DELETE. SyncAsync builds the URL from the cloud_base_url app setting,
 * adds bearer, merchant and store headers from the base class's cloud settings, and attaches an
 * idempotency key when one is given. It logs the outgoing JSON and the raw response, then returns
 * the cloud-assigned id from data.id. Errors are logged and rethrown.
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
    /// <summary>
    /// 订单作废 API 客户端
    /// </summary>
    public class OrderVoidCloudClient : BaseCloudClient<OrderVoidLists, OrderVoidCloudModel>
    {
        public OrderVoidCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
            : base(httpClient, cloudSettings) { }

        public override async Task<(bool success, string cloudId)> SyncAsync(
            string entityId, OrderVoidCloudModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                var BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/NewOrder/OrderVoid";
                
                if (operation != SyncOperation.Create)
                {
                    // The record id comes from CloudId, then model.Id, then entityId, with empty
                    // values skipped. For example, all three empty gives
                    // {base}/NewOrder/OrderVoid/ with a trailing slash.
                    var idForUrl = !string.IsNullOrEmpty(model.CloudId)
                        ? model.CloudId
                        : (!string.IsNullOrEmpty(model.Id) ? model.Id : entityId);

                    url += $"/{idForUrl}";
                }

                              
                var method = operation switch
                {
                    SyncOperation.Create => HttpMethod.Post,
                    SyncOperation.Update => HttpMethod.Put,
                    SyncOperation.Delete => HttpMethod.Delete,
                    _ => throw new ArgumentException($"Unsupported operation: {operation}")
                };

                // Any operation outside the three has already thrown ArgumentException in the
                // switch, and the catch logs and rethrows it.
                var request = new HttpRequestMessage(method, url);

                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);
                request.Headers.Add("store-id", _cloudSettings.StoreId);

                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    Logger.Info($"OrderVoid sync with idempotency key: {idempotencyKey}");
                }

                // Delete requests carry no body, so only create and update serialize the model.
                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    Logger.Info($"OrderVoid sync request to {url}: {json}");
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                // The body is read before the status check so that failures can include it in the
                // exception message.
                var responseContent = await response.Content.ReadAsStringAsync();

                Logger.Info($"OrderVoid sync response: {response.StatusCode} - {responseContent}");

                if (!response.IsSuccessStatusCode)
                {
                    // A 409 Conflict is reported as success for every operation, but with no cloud
                    // id.
                    if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        Logger.Info("Received 409 Conflict, treating as success");
                        return (true, null);
                    }

                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // A successful delete returns no cloud id.
                if (operation == SyncOperation.Delete) return (true, null);

                var cloudResponse = JsonConvert.DeserializeObject<dynamic>(responseContent);
                // The null-conditional chain gives null when data or id is absent. An unparsable
                // body throws into the catch even after a success status.
                var cloudId = cloudResponse?.data?.id?.ToString();

                return (true, cloudId);
            }
            catch (Exception ex)
            {
                // Logs here, then rethrows the original exception so the caller still sees the
                // failure.
                Logger.Exception(ex);
                throw;
            }
        }
    }
}
