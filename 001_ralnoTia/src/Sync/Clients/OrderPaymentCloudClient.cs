/*
 * Pushes one order payment to the cloud API at NewOrder/OrderPayments, choosing POST, PUT or
 * DELETE from the sync operation. SyncAsync builds the URL from the cloud_base_url app setting,
 * attaches bearer, merchant and store headers from the base class's cloud settings, and passes any
 * idempotency key to the base helper. It sends the model as JSON except on delete, and on success
 * extracts the cloud-assigned id from the response. Unlike its sibling clients, it does not log
 * the request or response bodies. Timeouts and cancellations are logged separately from other
 * errors, and both kinds are rethrown.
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
    public class OrderPaymentCloudClient : BaseCloudClient<OrderPayments, OrderPaymentCloudModel>
    {
        public OrderPaymentCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
            : base(httpClient, cloudSettings) { }

        public override async Task<(bool success, string cloudId)> SyncAsync(
            string entityId, OrderPaymentCloudModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                var BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/NewOrder/OrderPayments";
                // Update and Delete address an existing record. The path id comes from CloudId,
                // then model.Id, then entityId, and empty strings count as missing.
                if (operation != SyncOperation.Create)
                {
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

                // An unsupported operation has already thrown ArgumentException in the switch,
                // which the general catch logs and rethrows.
                var request = new HttpRequestMessage(method, url);

                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);
                request.Headers.Add("store-id", _cloudSettings.StoreId);

                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    // Logging the key makes retries of the same payment traceable across attempts.
                    Logger.Info($"OrderPayment sync with idempotency key: {idempotencyKey}");
                }
                
                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    // A 409 Conflict is returned as success with a null cloudId, before the delete
                    // check, so it applies to every operation.
                    if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        Logger.Info("Received 409 Conflict, treating as success");
                        return (true, null);
                    }
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // A successful delete needs no id back.
                if (operation == SyncOperation.Delete) return (true, null);

                // 提取 cloudId
                string cloudId = null;
                // An empty success body skips parsing and leaves cloudId null. A non-JSON body
                // makes DeserializeObject throw into the catch.
                if (!string.IsNullOrEmpty(responseContent))
                {
                    var cloudResponse = JsonConvert.DeserializeObject<dynamic>(responseContent);
                    // 如果响应中有 id 字段则取 ToString()，否则保持 null
                    var responseId = cloudResponse?.data?.id?.ToString();
                    // An id present but empty is treated like a missing one. A numeric id such as
                    // 901 becomes "901".
                    if (!string.IsNullOrEmpty(responseId))
                    {
                        cloudId = responseId;
                        Logger.Info($"Cloud assigned ID {cloudId} for payment {entityId}");
                    }
                    else
                    {
                        Logger.Warn($"No valid cloudId in response for payment {entityId}");
                    }
                }

                // A null cloudId here still means the call succeeded, so the caller must handle a
                // missing id.
                return (true, cloudId);
            }
            catch (OperationCanceledException)
            {
                // HttpClient timeouts surface as TaskCanceledException, which derives from
                // OperationCanceledException. They land here, are logged as a timeout without the
                // full exception, and are rethrown unchanged.
                Logger.Error($"Request timeout for payment {entityId}");
                throw;
            } 
            catch (Exception ex)
            {
                // All other failures, including non-409 error statuses and JSON errors, are logged
                // in full and rethrown.
                Logger.Exception(ex);
                throw;
            }
        }
    }
}
