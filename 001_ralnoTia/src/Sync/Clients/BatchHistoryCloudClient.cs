/*
 * Pushes one batch history record to the cloud store API as a create, update or delete, and
 * reports back the id the cloud assigned. SyncAsync builds the URL from the cloud_base_url app
 * setting and picks the HTTP verb from the operation. It adds bearer, merchant and store headers
 * from the cloud settings held by the base class, and sends the model as JSON except on delete. It
 * then reads data.id from the reply. A 409 counts as success with no id, and any other failure is
 * logged and rethrown to the caller.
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
    public class BatchHistoryCloudClient : BaseCloudClient<BatchHistories, BatchHistoryCloudModel>
    {
        public BatchHistoryCloudClient(HttpClient httpClient = null, SystemCloudSettings cloudSettings = null)
            : base(httpClient, cloudSettings)
        {
        }

        public override async Task<(bool success, string cloudId)> SyncAsync(string entityId, BatchHistoryCloudModel model, SyncOperation operation, string idempotencyKey = null)
        {
            try
            {
                var BaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                var url = $"{BaseUrl}/Store/BatchHistory";
                
                // Every operation except Create targets one record, so an id goes in the path. The
                // choice falls from CloudId to the text of the model's Id to entityId; for
                // example, an empty CloudId with Id 42 gives .../Store/BatchHistory/42.
                if (operation != SyncOperation.Create)
                {
                    // Use CloudId if available, otherwise try Id or entityId
                    var idForUrl = !string.IsNullOrEmpty(model.CloudId) ? model.CloudId : 
                                  !string.IsNullOrEmpty(model.Id.ToString()) ? model.Id.ToString() : 
                                  entityId;
                    url += $"/{idForUrl}";
                }

                // The switch runs after the URL is built, so an unsupported operation throws
                // ArgumentException here, which the catch below logs and rethrows.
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
                request.Headers.Add("store-id", _cloudSettings.StoreId);

                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                }

                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    uServe.Utils.Logger.Info($"BatchHistory sync request to {url}: {json}");
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                // The body is read before the status check so that a failed reply's text can go
                // into the log and the exception.
                var responseContent = await response.Content.ReadAsStringAsync();
                
                uServe.Utils.Logger.Info($"BatchHistory sync response: {response.StatusCode} - {responseContent}");

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        uServe.Utils.Logger.Info("Received 409 Conflict, treating as success");
                        return (true, null);
                    }
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                // Parse response to extract cloud ID
                if (operation != SyncOperation.Delete)
                {
                    // The reply is parsed as dynamic and read as data.id; if either part is
                    // missing, the cloud id comes back null while success stays true.
                    var cloudResponse = JsonConvert.DeserializeObject<dynamic>(responseContent);
                    var cloudId = cloudResponse?.data?.id?.ToString();
                    return (true, (string)cloudId);
                }

                return (true, null);
            }
            catch (Exception ex)
            {
                uServe.Utils.Logger.Exception(ex);
                throw;
            }
        }
    }
}
