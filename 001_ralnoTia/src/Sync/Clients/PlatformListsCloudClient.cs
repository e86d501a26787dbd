/*
 * Sends one platform list record to a cloud REST endpoint and returns whether the call succeeded,
 * plus any id the cloud reports for it. The sync operation picks both the HTTP verb and whether an
 * id goes on the URL. The request carries bearer, merchant and store headers from the cloud
 * settings, and the model goes as a JSON body except on delete. A 409 Conflict counts as success,
 * while other failing statuses and errors are logged and rethrown.
 */
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ralnoTia.Entity.SystemSetting;
using uServe.Utils;
using System.Configuration;
namespace ralnoTia.Sync.Clients
{
    /// <summary>
    /// Overrides only SyncAsync, relying on the base class for the HTTP client, settings, logger
    /// and idempotency header.
    /// </summary>
    public class PlatformListsCloudClient : BaseCloudClient<PlatformLists, PlatformListsCloudModel>
    {
        public PlatformListsCloudClient(
          HttpClient httpClient = null,
          SystemCloudSettings cloudSettings = null)
          : base(httpClient, cloudSettings)
        {
        }
        public override async Task<(bool success, string cloudId)> SyncAsync(
  string entityId,
  PlatformListsCloudModel model,
  SyncOperation operation,
  string idempotencyKey = null)
        {
            try
            {
                // Get base URL from config
                string BaseUrl = ConfigurationManager.AppSettings["cloud_base_url"];

                string url = BaseUrl + "/System/PlatformList";
                if (operation == SyncOperation.Delete)
                {
                    // Falls back to the local entity id when no cloud id is known, for example
                    // CloudId null and entityId "42" gives ".../System/PlatformList/42".
                    string idForUrl = model.CloudId ?? entityId;
                    url = url + "/" + idForUrl;
                }


                HttpMethod method;
                switch (operation)
                {
                    case SyncOperation.Create:
                        method = HttpMethod.Post;
                        break;
                    case SyncOperation.Update:
                        method = HttpMethod.Put;
                        // Update targets the same id-suffixed URL, while Create posts to the bare
                        // collection URL.
                        url += ($"/{model.CloudId ?? entityId}");
                        break;
                    case SyncOperation.Delete:
                        method = HttpMethod.Delete;
                        break;
                    default:
                        // Thrown inside the try, so it is logged and rethrown by the catch below.
                        throw new ArgumentException($"Unsupported operation: {operation}");
                }

                var request = new HttpRequestMessage(method, url);

                request.Headers.Add("Authorization", $"Bearer {_cloudSettings.AccessToken}");
                request.Headers.Add("Merchant-Id", _cloudSettings.MerchantId);
                request.Headers.Add("Store-Id", _cloudSettings.StoreId);

                // The header is added only for a non-empty key.
                if (!string.IsNullOrEmpty(idempotencyKey))
                {
                    AddIdempotencyKey(request, idempotencyKey);
                    Logger.Info($"PlatformLists sync with idempotency key: {idempotencyKey}");
                }


                if (operation != SyncOperation.Delete)
                {
                    var json = JsonConvert.SerializeObject(model);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(request);
                // The body is read before the status check so a failure message can include the
                // server's text.
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        Logger.Info("Received 409 Conflict, treating as success");
                        // The returned cloud id is null here, so callers get no id from a
                        // conflict.
                        return (true, null);
                    }
                    throw new Exception($"API returned {response.StatusCode}: {responseContent}");
                }

                if (operation == SyncOperation.Delete)
                {
                    return (true, null);
                }

                string cloudId = null;
                if (!string.IsNullOrEmpty(responseContent))
                {
                    // The id is taken from data.result.id first, then data.id. If neither exists,
                    // success is still returned with a null id.
                    dynamic cloudResponse = JsonConvert.DeserializeObject(responseContent);
                    if (cloudResponse?.data?.result?.id != null)
                    {
                        cloudId = cloudResponse.data.result.id.ToString();
                    }
                    else if (cloudResponse?.data?.id != null)
                    {
                        cloudId = cloudResponse.data.id.ToString();
                    }
                }

                return (true, cloudId);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // A bare throw keeps the original stack trace, and failure always surfaces as an
                // exception, never as a false result.
                throw;
            }
        }
    }
}
