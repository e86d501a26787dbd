/*
 * Sends one clock-in/out record to the cloud API by mapping a sync operation onto POST, PUT or
 * DELETE against the Store/ClockInOut endpoint. SyncAsync builds the URL from the cloud_base_url
 * app setting and adds bearer, merchant and store headers from the base class's cloud settings. It
 * sends the model as JSON except on delete, logs both request and response, and reads back the id
 * the cloud assigns. Success comes back as a tuple, and every failure is logged and rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Models;

namespace ralnoTia.Sync.Clients
{
    public class ClockInOutCloudClient : BaseCloudClient<ClockInOutList, ClockInOutCloudModel>
    {
        public ClockInOutCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
            : base(httpClient, cloudSettings) { }

        /// <summary>
        /// Every return is (true, ...), so failure is reported only by throwing. cloudId is null
        /// for deletes, for 409 replies, and when the body has no data.id.
        /// </summary>
        public override async Task<(bool success, string cloudId)> SyncAsync(
            string entityId, ClockInOutCloudModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                // 构造请求URL
                var BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/Store/ClockInOut";

                // 对于Create以外的操作，添加ID到URL
                if (operation != SyncOperation.Create)
                {
                    // The id is taken from CloudId, then model.Id, then entityId, skipping null or
                    // empty values. For example, CloudId "" and Id "42" give
                    // {base}/Store/ClockInOut/42.
                    var idForUrl = !string.IsNullOrEmpty(model.CloudId)
                        ? model.CloudId
                        : (!string.IsNullOrEmpty(model.Id) ? model.Id : entityId);

                    url += $"/{idForUrl}";
                }

                // 确定HTTP方法
                var method = operation switch
                {
                    SyncOperation.Create => HttpMethod.Post,
                    SyncOperation.Update => HttpMethod.Put,
                    SyncOperation.Delete => HttpMethod.Delete,
                    _ => throw new ArgumentException($"Unsupported operation: {operation}")
                };

                // An operation other than Create, Update or Delete makes the switch above throw
                // ArgumentException, which the catch below logs and rethrows.
                var request = new HttpRequestMessage(method, url);

                // 添加认证头部
                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("merchant-id", _cloudSettings.MerchantId);
                request.Headers.Add("store-id", _cloudSettings.StoreId);

                // 添加幂等性密钥
                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                }

                // 添加请求体（DELETE操作不需要）
                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    Logger.Info($"ClockInOut sync request to {url}: {json}");
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                // 发送请求
                var response = await _httpClient.SendAsync(request);
                // The body is read before the status check so it can appear in the log and in the
                // error message.
                var responseContent = await response.Content.ReadAsStringAsync();

                Logger.Info($"ClockInOut sync response: {response.StatusCode} - {responseContent}");

                if (!response.IsSuccessStatusCode)
                {
                    // A 409 Conflict counts as success for any operation but carries no cloud id,
                    // so a create answered with 409 leaves the caller without one.
                    if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        Logger.Info("Received 409 Conflict, treating as success");
                        return (true, null);
                    }
                    else
                        throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // 对于DELETE操作，不需要处理返回的cloudId
                if (operation == SyncOperation.Delete)
                {
                    return (true, null);
                }

                // 解析返回的云端ID
                var cloudResponse = JsonConvert.DeserializeObject<dynamic>(responseContent);
                // Parsing into dynamic lets the null-conditional chain yield null when data or id
                // is absent. A numeric id such as 57 becomes "57", and a body that is not valid
                // JSON throws here and reaches the catch.
                var cloudId = cloudResponse?.data?.id?.ToString();

                return (true, cloudId);
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original exception and stack trace for the caller after
                // logging.
                Logger.Exception(ex);
                throw;
            }
        }
    }
}
