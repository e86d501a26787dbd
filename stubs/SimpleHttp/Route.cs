// Stand-in for the SimpleHTTP router (HttpListener based) as the routes call it: Route.Add/Before/
// OnHttpRequestAsync and HttpServer.ListenAsync, written from the call sites over System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SimpleHttp
{
    public delegate void HttpAction(HttpListenerRequest request, HttpListenerResponse response, Dictionary<string, string> args);

    public delegate Task HttpActionAsync(HttpListenerRequest request, HttpListenerResponse response, Dictionary<string, string> args);

    public static class Route
    {
        private static readonly List<(Regex Pattern, string Method, HttpActionAsync Action)> routes = new();

        /// <summary>Runs before the routes; returning true means the request has been answered.</summary>
        public static Func<HttpListenerRequest, HttpListenerResponse, bool> Before { get; set; }

        public static void Add(string pattern, HttpAction action, string method = "GET")
        {
            Add(pattern, (rq, rp, args) => { action(rq, rp, args); return Task.CompletedTask; }, method);
        }

        /// <summary>
        /// `{name}` takes one path segment into args[name]; after a '?' in the pattern it takes the rest of
        /// the URL (`filter?{query}` gets the whole query string). Patterns match the raw path and query,
        /// ignoring case; the method is matched ignoring case ("Get" serves GET).
        /// </summary>
        public static void Add(string pattern, HttpActionAsync action, string method = "GET")
        {
            int queryStart = pattern.IndexOf('?');
            var regex = new StringBuilder("^");
            int last = 0;
            foreach (Match m in Regex.Matches(pattern, @"\{(\w+)\}"))
            {
                regex.Append(Regex.Escape(pattern.Substring(last, m.Index - last)));
                regex.Append("(?<").Append(m.Groups[1].Value).Append(queryStart >= 0 && m.Index > queryStart ? ">.*)" : ">[^/?]+)");
                last = m.Index + m.Length;
            }
            regex.Append(Regex.Escape(pattern.Substring(last))).Append('$');
            lock (routes)
                routes.Add((new Regex(regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), method, action));
        }

        /// <summary>Before, then the first route in registration order; a throw is answered with 500.</summary>
        public static async Task OnHttpRequestAsync(HttpListenerRequest request, HttpListenerResponse response)
        {
            try
            {
                if (Before != null && Before(request, response)) return;

                (Regex Pattern, string Method, HttpActionAsync Action)[] candidates;
                lock (routes) candidates = routes.ToArray();
                string url = request.RawUrl ?? "/";
                foreach (var (pattern, method, action) in candidates)
                {
                    if (!string.Equals(method, request.HttpMethod, StringComparison.OrdinalIgnoreCase)) continue;
                    Match match = pattern.Match(url);
                    if (!match.Success) continue;

                    var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string name in pattern.GetGroupNames().Where(n => n != "0"))
                        args[name] = match.Groups[name].Value;
                    await action(request, response, args);
                    return;
                }
                response.WithCORS().WithCode(HttpStatusCode.NotFound).AsText("Not Found");
            }
            catch (Exception ex)
            {
                try { response.WithCORS().WithCode(HttpStatusCode.InternalServerError).AsText(ex.Message, "text/plain"); }
                catch { }
            }
        }
    }

    public static class HttpServer
    {
        /// <summary>
        /// Serves prefix ("http://host:port/", "http://+:port/") until token is cancelled, with at most
        /// maxHttpConnectionCount requests in flight; each request runs onHttpRequestAsync on the pool.
        /// </summary>
        public static async Task ListenAsync(string httpListenerPrefix, CancellationToken token,
            Func<HttpListenerRequest, HttpListenerResponse, Task> onHttpRequestAsync, int maxHttpConnectionCount = 32)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(httpListenerPrefix);
            listener.Start();
            var slots = new SemaphoreSlim(maxHttpConnectionCount);
            using (token.Register(() => listener.Close()))
            {
                while (!token.IsCancellationRequested)
                {
                    try { await slots.WaitAsync(token); }
                    catch (OperationCanceledException) { break; }

                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception)
                    {
                        slots.Release();
                        if (token.IsCancellationRequested || !listener.IsListening) break;
                        continue;
                    }

                    _ = Task.Run(async () =>
                    {
                        try { await onHttpRequestAsync(context.Request, context.Response); }
                        catch
                        {
                            try { context.Response.StatusCode = 500; context.Response.Close(); } catch { }
                        }
                        finally { slots.Release(); }
                    });
                }
            }
            if (listener.IsListening) listener.Close();
        }
    }
}
