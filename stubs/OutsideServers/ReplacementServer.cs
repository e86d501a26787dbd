// Stand-in for the outside servers the program's clients call: the cloud sync API (cloud_base_url),
// the online-order API (api_url), the daldeTro order API, Chowly (menu PUT and order poll), the
// metrics collector (under the cloud API) and the Liven payment API. One HttpListener on 127.0.0.1 keeps in
// memory what it is sent and answers in the shapes the clients parse.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OutsideServers
{
    /// <summary>One request as received; Path is the decoded absolute path, Query the raw query.</summary>
    public record Received(string Method, string Path, string Query, IReadOnlyDictionary<string, string> Headers, string Body);

    /// <summary>
    /// Orders a test puts in for a poller, and what became of them. Each order is identified by
    /// IdField ("orderId" for the online-order and daldeTro APIs, "uuid" for Chowly). A feed that
    /// clears on fetch hands each order out once; the others keep it until it is deleted.
    /// </summary>
    public class OrderFeed
    {
        private readonly List<JObject> pending = new(), fetched = new();
        private readonly List<string> deleted = new();
        private readonly bool clearOnFetch;
        private int nextId = 5000;

        internal OrderFeed(string idField, bool clearOnFetch)
        {
            IdField = idField;
            this.clearOnFetch = clearOnFetch;
        }

        public string IdField { get; }
        public List<JObject> Pending { get { lock (this) return pending.ToList(); } }
        /// <summary>Every order handed out, once per fetch that included it.</summary>
        public List<JObject> Fetched { get { lock (this) return fetched.ToList(); } }
        /// <summary>Ids the client deleted or acknowledged after saving.</summary>
        public List<string> Deleted { get { lock (this) return deleted.ToList(); } }

        /// <summary>Queues an order; one without an id gets a new one. Returns the id.</summary>
        public string Add(JObject order)
        {
            lock (this)
            {
                order[IdField] ??= IdField == "uuid" ? (JToken)Guid.NewGuid().ToString() : ++nextId;
                pending.Add(order);
                return order[IdField].ToString();
            }
        }

        internal JArray Fetch()
        {
            lock (this)
            {
                fetched.AddRange(pending.Select(o => (JObject)o.DeepClone()));
                var list = new JArray(pending.Select(o => o.DeepClone()));
                if (clearOnFetch) pending.Clear();
                return list;
            }
        }

        internal JObject Find(string id)
        {
            lock (this) return pending.Concat(fetched).LastOrDefault(o => o[IdField]?.ToString() == id);
        }

        internal void Delete(string id)
        {
            lock (this)
            {
                deleted.Add(id);
                pending.RemoveAll(o => o[IdField]?.ToString() == id);
            }
        }
    }

    /// <summary>
    /// Serves under one prefix: /cloud (cloud API), /online/orders, /daldetro/orders,
    /// /chowly/orders, /chowly/menu and /liven. Settings gives the App.config values.
    /// </summary>
    public class ReplacementServer : IDisposable
    {
        // Cloud collections the clients post to or list; a path that is one of them never reads
        // as collection + item id.
        private static readonly string[] Collections =
        {
            "neworder/orders", "neworder/orderpayments", "neworder/ordervoid", "store/clockinout",
            "store/batchhistory", "system/platformlist", "system/systementity", "giftcards",
            "loyalty/account", "loyalty/account/points", "loyalty/customer", "loyalty/rule",
            "loyalty/reward", "syncorder", "syncorderpayment",
        };

        private readonly HttpListener listener = new();
        private readonly object gate = new();
        private readonly List<Received> requests = new();
        private readonly Dictionary<string, List<JObject>> store = new(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> idempotencyKeys = new();
        private long nextId = 1000;
        private int failCount;
        private string failPath;

        /// <param name="prefix">e.g. "http://127.0.0.1:18080/"</param>
        public ReplacementServer(string prefix)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            listener.Prefixes.Add(Prefix);
            foreach (var name in Collections) store[name] = new List<JObject>();
        }

        public string Prefix { get; }
        public OrderFeed OnlineOrders { get; } = new("orderId", false);
        public OrderFeed DaldetroOrders { get; } = new("orderId", true);
        public OrderFeed ChowlyOrders { get; } = new("uuid", true);
        /// <summary>The Liven stand-in answers unpaid unless a test sets this.</summary>
        public bool LivenPaid { get; set; }

        /// <summary>App.config values that point the clients here (the metrics collector posts under cloud_base_url;
        /// Liven takes the address from its provider parameters' apiUrl: Prefix + "liven/v3/").</summary>
        public Dictionary<string, string> Settings => new()
        {
            ["cloud_base_url"] = Prefix + "cloud",
            ["api_url"] = Prefix + "online/orders",
            ["daldetro_api_url"] = Prefix + "daldetro/orders",
            ["chowly_api_url"] = Prefix + "chowly/orders",
            ["chowly_url"] = Prefix + "chowly/menu",
        };

        /// <summary>Adds an order in the shape of OnlineOrder.Value (orderId, order, orderParams, ...).</summary>
        public string AddOnlineOrder(JObject value) => OnlineOrders.Add(value);
        public string AddDaldetroOrder(JObject value) => DaldetroOrders.Add(value);
        /// <summary>Adds an order in the shape of Chowly.Order.Chowly (uuid, payload, mapping, ...).</summary>
        public string AddChowlyOrder(JObject order) => ChowlyOrders.Add(order);

        /// <summary>The next count cloud requests (whose path contains pathContains, if given) get a 500.</summary>
        public void FailNext(int count, string pathContains = null)
        {
            lock (gate) { failCount = count; failPath = pathContains; }
        }

        public List<Received> Requests { get { lock (gate) return requests.ToList(); } }

        /// <summary>
        /// Kept records by collection: cloud paths without the /cloud prefix in lower case
        /// ("neworder/orders", "giftcards/12/transactions", "syncorder", "loyalty/rule/apply"),
        /// plus "chowly/menu" and "liven/payments".
        /// </summary>
        public Dictionary<string, List<JObject>> Store
        {
            get { lock (gate) return store.ToDictionary(e => e.Key, e => e.Value.Select(o => (JObject)o.DeepClone()).ToList(), StringComparer.OrdinalIgnoreCase); }
        }

        public List<JObject> Kept(string collection)
        {
            lock (gate) return store.TryGetValue(collection.Trim('/'), out var list) ? list.Select(o => (JObject)o.DeepClone()).ToList() : new List<JObject>();
        }

        public void Start()
        {
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        private async Task Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = await reader.ReadToEndAsync();
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            var got = new Received(request.HttpMethod.ToUpperInvariant(), "/" + path, request.Url.Query,
                request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers[k], StringComparer.OrdinalIgnoreCase), body);
            lock (gate) requests.Add(got);

            int code;
            string text;
            try { (code, text) = Answer(got, path.Split('/'), request.QueryString); }
            catch (Exception ex) { (code, text) = (500, Reply("500", ex.Message, null)); }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = code;
                context.Response.ContentType = text == "1" ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        private (int, string) Answer(Received got, string[] seg, NameValueCollection query)
        {
            switch (seg[0].ToLowerInvariant())
            {
                case "cloud":
                    return Cloud(got, seg.Skip(1).Where(s => s != "").ToArray(), query);
                case "online":
                    return Feed(OnlineOrders, got, seg, true);
                case "daldetro":
                    return Feed(DaldetroOrders, got, seg, true);
                case "chowly" when seg.Length > 1 && seg[1].Equals("menu", StringComparison.OrdinalIgnoreCase):
                    Keep("chowly/menu", ParseOrText(got.Body));
                    return (200, Reply("0", "success", null));
                case "chowly":
                    return Feed(ChowlyOrders, got, seg, false);
                case "liven":
                    return Liven(got, seg);
            }
            return (404, Reply("404", "not found", null));
        }

        // Poll = GET or POST on the feed path; any call on {feed path}/{id} other than GET
        // deletes or acknowledges that order. The order APIs answer OnlineOrder.Orders
        // ({success, code, data:{values}}); Chowly answers a plain array of orders.
        private static (int, string) Feed(OrderFeed feed, Received got, string[] seg, bool envelope)
        {
            var ok = new JObject { ["success"] = true, ["code"] = 200, ["locale"] = "en", ["message"] = "success" };
            if (seg.Length <= 2)
            {
                if (got.Method != "GET" && got.Method != "POST") return (405, ok.ToString(Formatting.None));
                var orders = feed.Fetch();
                if (!envelope) return (200, orders.ToString(Formatting.None));
                ok["data"] = new JObject { ["values"] = orders };
                return (200, ok.ToString(Formatting.None));
            }
            var id = seg[2];
            if (got.Method == "GET")
            {
                var order = feed.Find(id);
                return order == null ? (404, Reply("404", "not found", null)) : (200, order.ToString(Formatting.None));
            }
            feed.Delete(id);
            return (200, ok.ToString(Formatting.None));
        }

        private (int, string) Liven(Received got, string[] seg)
        {
            var path = got.Path.ToLowerInvariant();
            var answer = new JObject { ["paid"] = LivenPaid, ["status"] = LivenPaid ? "PAID" : "UNPAID" };
            if (got.Method == "POST" && path.Contains("/coupon/pay/update/"))
            {
                answer["nonce"] = seg[^1];
                Keep("liven/payments", new JObject { ["nonce"] = seg[^1], ["body"] = got.Body, ["paid"] = LivenPaid });
                return (200, answer.ToString(Formatting.None));
            }
            return path.EndsWith("/coupon/pay") ? (200, answer.ToString(Formatting.None)) : (404, Reply("404", "not found", null));
        }

        // The cloud API: a generic store of collections keyed by path. Every client reads the new
        // id from data.id, data.result.id or Data.Result.Id, and the code "0" passes the body
        // checks; a second create with the same Idempotency-Key answers 409. Array bodies (the
        // legacy SyncOrder / SyncOrderPayment pushes) are kept item by item and answered "1".
        private (int, string) Cloud(Received got, string[] s, NameValueCollection query)
        {
            var key = string.Join("/", s).ToLowerInvariant();
            var body = ParseOrText(got.Body);
            got.Headers.TryGetValue("Idempotency-Key", out var idempotencyKey);
            lock (gate)
            {
                if (failCount > 0 && (failPath == null || got.Path.Contains(failPath, StringComparison.OrdinalIgnoreCase)))
                {
                    failCount--;
                    return (500, Reply("500", "failure asked for by the test", null));
                }
                if (got.Method == "GET" && s.Length == 4 && key.StartsWith("loyalty/customer/phone/"))
                {
                    // Read both as data (OrderPayment) and as Data (LoyaltyCustomer) through dynamic.
                    var hits = new JArray(Items("loyalty/customer").Where(o => Field(o, "phone") == s[3]).Select(o => Out("loyalty/customer", o)));
                    return (200, new JObject { ["code"] = "0", ["message"] = "success", ["data"] = hits, ["Data"] = hits.DeepClone() }.ToString(Formatting.None));
                }
                if (got.Method == "GET" && key.StartsWith("loyalty/reward/merchant/"))
                    return List("loyalty/reward", query);

                if (got.Method == "POST" || store.ContainsKey(key) && got.Method != "GET" || s.Length < 2)
                {
                    if (got.Method == "GET") return List(key, query);
                    if (got.Method == "DELETE") return (200, Reply("0", "success", null));
                    if (body is JArray array)
                    {
                        foreach (var item in array) Create(key, item);
                        return (200, "1");
                    }
                    if (!string.IsNullOrEmpty(idempotencyKey) && !idempotencyKeys.Add(key + "|" + idempotencyKey))
                        return (409, Reply("409", "duplicate request", null));
                    return (200, Reply("0", "success", IdData(Create(key, body))));
                }
                if (got.Method == "GET" && (store.ContainsKey(key) || query["page"] != null || query["limit"] != null))
                    return List(key, query);

                var collection = string.Join("/", s.Take(s.Length - 1)).ToLowerInvariant();
                var id = s[^1];
                var found = Items(collection).FirstOrDefault(o => o["id"]?.ToString() == id);
                switch (got.Method)
                {
                    case "GET":
                        return found == null ? (404, Reply("404", "not found", null)) : (200, Reply("0", "success", Out(collection, found)));
                    case "DELETE":
                        if (found != null) store[collection].Remove(found);
                        return (200, Reply("0", "success", null));
                    default:
                        // PUT and PATCH update the record, or add it when it is not there.
                        if (found == null)
                        {
                            found = new JObject { ["id"] = id };
                            if (!store.ContainsKey(collection)) store[collection] = new List<JObject>();
                            store[collection].Add(found);
                        }
                        found.Merge(Record(body));
                        found["id"] = id;
                        return (200, Reply("0", "success", IdData(id)));
                }
            }
        }

        private (int, string) List(string collection, NameValueCollection query)
        {
            var filter = string.IsNullOrEmpty(query["filter"]) ? null : JObject.Parse(query["filter"]);
            var items = Items(collection).Where(o => Match(o, filter)).ToList();
            if ((query["direction"] ?? "").StartsWith("desc", StringComparison.OrdinalIgnoreCase)) items.Reverse();
            int page = int.TryParse(query["page"], out var p) && p > 0 ? p : 1;
            int limit = int.TryParse(query["limit"], out var l) && l > 0 ? l : int.MaxValue;
            var list = new JArray(items.Skip((int)Math.Min((long)(page - 1) * limit, items.Count)).Take(limit).Select(o => Out(collection, o)));
            return (200, Reply("0", "success", new JObject { ["list"] = list, ["total"] = items.Count }));
        }

        // Filter as the routes send it: {Logic, Filters|Conditions:[{Field|property, Operator, Value}]},
        // names in any case; EQ and CONTAINS, compared as text ignoring case.
        private static bool Match(JObject item, JObject filter)
        {
            if (filter == null || (Get(filter, "Filters") ?? Get(filter, "Conditions")) is not JArray conditions || conditions.Count == 0) return true;
            bool Test(JToken c)
            {
                var have = Field(item, (Get(c, "Field") ?? Get(c, "Property"))?.ToString()) ?? "";
                var want = Get(c, "Value")?.ToString() ?? "";
                return string.Equals(Get(c, "Operator")?.ToString(), "CONTAINS", StringComparison.OrdinalIgnoreCase)
                    ? have.Contains(want, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(have, want, StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(Get(filter, "Logic")?.ToString(), "Or", StringComparison.OrdinalIgnoreCase) ? conditions.Any(Test) : conditions.All(Test);
        }

        private List<JObject> Items(string collection) => store.TryGetValue(collection, out var list) ? list : new List<JObject>();

        // A new record with a new id; the id the client sent (its local id) is kept as localId.
        private string Create(string collection, JToken body)
        {
            var record = Record(body);
            var localId = Get(record, "id");
            if (localId != null && localId.Type != JTokenType.Null) record["localId"] = localId.DeepClone();
            var id = (++nextId).ToString();
            record["id"] = nextId;
            if (!store.ContainsKey(collection)) store[collection] = new List<JObject>();
            store[collection].Add(record);
            return id;
        }

        private void Keep(string collection, JToken body)
        {
            lock (gate)
            {
                if (!store.ContainsKey(collection)) store[collection] = new List<JObject>();
                store[collection].Add(body as JObject ?? new JObject { ["value"] = body });
            }
        }

        // The body as an object without its own id fields (any case); other bodies as {value}.
        private static JObject Record(JToken body)
        {
            var record = body is JObject o ? (JObject)o.DeepClone() : new JObject { ["value"] = body };
            var ids = record.Properties().Where(p => p.Name.Equals("id", StringComparison.OrdinalIgnoreCase)).ToList();
            if (ids.Count > 0) record["id"] = ids[0].Value;
            foreach (var p in ids.Where(p => p.Name != "id")) p.Remove();
            return record;
        }

        // Loyalty customers also answer their accountId, which the payment route reads.
        private static JObject Out(string collection, JObject item)
        {
            var copy = (JObject)item.DeepClone();
            if (collection == "loyalty/customer" && copy["accountId"] == null) copy["accountId"] = copy["id"]?.ToString();
            return copy;
        }

        private static JObject IdData(string id) => new()
        {
            ["id"] = long.TryParse(id, out var n) ? n : id,
            ["result"] = new JObject { ["id"] = id },
        };

        private static string Reply(string code, string message, JToken data) =>
            new JObject { ["code"] = code, ["message"] = message, ["data"] = data }.ToString(Formatting.None);

        private static JToken Get(JToken o, string name) => name == null ? null : (o as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        private static string Field(JObject o, string name) => Get(o, name)?.ToString();

        private static JToken ParseOrText(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return JValue.CreateNull();
            try { return JToken.Parse(text); }
            catch (JsonReaderException) { return text; }
        }
    }
}
