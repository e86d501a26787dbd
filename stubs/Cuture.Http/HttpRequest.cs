// Stand-in for the Cuture.Http fluent request helpers, over one shared HttpClient: a URL string makes a
// request, the caller sets Method, Headers and a JSON or form body, and TryGetAsStringAsync sends it. It
// never throws: a failure is returned in Exception, and the body of any answer (error codes too) in Data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Cuture.Http
{
    public interface IHttpRequest
    {
        HttpMethod Method { get; set; }
        HttpRequestHeaders Headers { get; }
        HttpContent Content { get; set; }
    }

    public class TextHttpOperationResult<T>
    {
        public T Data { get; set; }
        public HttpResponseMessage ResponseMessage { get; set; }
        public Exception Exception { get; set; }
    }

    public static class HttpRequestExtensions
    {
        private static readonly HttpClient client = new();

        private sealed class Request : IHttpRequest
        {
            public readonly string Url;
            public readonly HttpRequestMessage Message = new();
            public Request(string url) { Url = url; }
            public HttpMethod Method { get => Message.Method; set => Message.Method = value; }
            public HttpRequestHeaders Headers => Message.Headers;
            public HttpContent Content { get => Message.Content; set => Message.Content = value; }
        }

        /// <summary>A GET request to url; the URL is checked only when the request is sent.</summary>
        public static IHttpRequest CreateHttpRequest(this string url) => new Request(url);

        public static IHttpRequest WithJsonContent(this IHttpRequest request, string json)
        {
            request.Content = new StringContent(json ?? "", Encoding.UTF8, "application/json");
            return request;
        }

        /// <summary>The public properties of content (an anonymous object) as a url-encoded form.</summary>
        public static IHttpRequest WithFormContent(this IHttpRequest request, object content)
        {
            request.Content = new FormUrlEncodedContent(content.GetType().GetProperties()
                .Select(p => new KeyValuePair<string, string>(p.Name, Convert.ToString(p.GetValue(content)))));
            return request;
        }

        public static async Task<TextHttpOperationResult<string>> TryGetAsStringAsync(this IHttpRequest request)
        {
            var result = new TextHttpOperationResult<string>();
            try
            {
                var sent = (Request)request;
                sent.Message.RequestUri = new Uri(sent.Url);
                result.ResponseMessage = await client.SendAsync(sent.Message);
                result.Data = await result.ResponseMessage.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return result;
        }
    }
}
