using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.Common
{
    /// <summary>
    /// Plain REST calls to {baseUrl}/{endpoint} with the cloud sync headers (bearer token,
    /// merchant and store id). The GET helpers throw HttpRequestException, whose message holds the
    /// status code, on a non-success answer; PUT and PATCH hand the response back unchecked.
    /// </summary>
    public class CloudHttpClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly SystemCloudSettings _settings;
        private readonly string _baseUrl;

        public CloudHttpClient(SystemCloudSettings settings, string baseUrl)
        {
            _settings = settings;
            _baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
        }

        /// <summary>
        /// One page (1-based) of a list endpoint; queryParams (filter, sort, direction, ...) are
        /// added to the query string as given.
        /// </summary>
        public Task<CloudApiSingleResponse<CloudApiData<T>>> GetCloudListAsync<T>(string endpoint, int page, int limit, Dictionary<string, string> queryParams)
        {
            var query = new List<string> { "page=" + page, "limit=" + limit };
            if (queryParams != null)
                query.AddRange(queryParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            return GetAsync<CloudApiSingleResponse<CloudApiData<T>>>(endpoint + "?" + string.Join("&", query));
        }

        public Task<CloudApiSingleResponse<T>> GetCloudItemAsync<T>(string endpoint, string id)
        {
            return GetAsync<CloudApiSingleResponse<T>>(endpoint.TrimEnd('/') + "/" + Uri.EscapeDataString(id ?? string.Empty));
        }

        /// <summary>
        /// The body deserialized as T (a JObject for dynamic); an empty body gives default(T).
        /// </summary>
        public async Task<T> GetAsync<T>(string endpoint)
        {
            using (var response = await Http.SendAsync(CreateRequest(HttpMethod.Get, endpoint, null)))
            {
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"Cloud GET {endpoint} failed: {(int)response.StatusCode} ({response.StatusCode}) {body}", null, response.StatusCode);
                return string.IsNullOrWhiteSpace(body) ? default(T) : JsonConvert.DeserializeObject<T>(body);
            }
        }

        public Task<HttpResponseMessage> PutAsync(string endpoint, object body)
        {
            return Http.SendAsync(CreateRequest(HttpMethod.Put, endpoint, body));
        }

        public Task<HttpResponseMessage> PatchAsync(string endpoint, object body)
        {
            return Http.SendAsync(CreateRequest(HttpMethod.Patch, endpoint, body));
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string endpoint, object body)
        {
            var request = new HttpRequestMessage(method, _baseUrl + "/" + endpoint.TrimStart('/'));
            request.Headers.Add("Authorization", "Bearer " + _settings?.AccessToken);
            request.Headers.Add("merchant-id", _settings?.MerchantId);
            request.Headers.Add("store-id", _settings?.StoreId);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return request;
        }
    }
}
