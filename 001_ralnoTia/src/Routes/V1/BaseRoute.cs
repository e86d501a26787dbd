/*
 * Supplies the request gate and the shared helpers that route classes in this namespace build on.
 * The constructor installs a Route.Before hook. For each request, the hook first tries to serve
 * static files and display pages. It then lets listed open or maintenance routes through.
 * Everything else needs an Authorization header whose tag and user id match a stored access-token
 * row. Protected helpers push order notifications to a socket server on a background task and send
 * gzip-compressed text bodies. The remaining helpers build menu trees of categories, items,
 * modifiers, sections, variants and printers, either from the MenuListCache, SettingListCache and
 * CommonCache lists or, in the GetDB* variants, from per-row queries through MySqlORM.DB, and
 * several of them write Language, Printers or HappyHour onto the cached objects they look up.
 */
using FreeSql;
using SimpleHttp;
using SocketLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.Service;
using Method = SimpleHTTP.Common.HttpMethods.Method;

namespace ralnoTia.Routes.V1
{
    /// <summary>
    /// Route classes derive from this type. Route.Before is assigned through the type name, so it
    /// is a single static hook. Every constructed instance replaces it with an equivalent lambda,
    /// and the most recently created instance supplies the hook that runs.
    /// </summary>
    public class BaseRoute
    {
        public BaseRoute()
        {
            // Each branch that writes a response itself returns true. Each branch that lets the
            // request go on without writing anything returns false, leaving it to the route
            // handlers. The checks run in a fixed order: static files for GET, OPTIONS preflight,
            // display pages, the method-specific allow lists, the exact-match open routes and
            // finally the token check.
            Route.Before = (myRequest, myResponse) =>
            {
                if (myRequest.HttpMethod == Method.GET.ToString())
                {
                    try
                    {
                        // GET requests are logged and offered to FilesResponse.SendResponse. A
                        // non-empty result is treated as a file path and streamed back with CORS
                        // headers. An empty result, or any exception in this block, leaves nothing
                        // written, and the request carries on to the checks below.
                        Logger.Route(myRequest);
                        string myFile = Service.FilesResponse.SendResponse(myRequest);

                        Console.WriteLine(myFile.ToString());
                        if (!string.IsNullOrEmpty(myFile))
                        {
                            myResponse.WithCORS().AsFile(myRequest, myFile);
                            return true;
                        }
                    }
                    catch { } finally { }
                }


                // OPTIONS preflight requests are answered at once with an empty text/html body
                // plus CORS headers, before any token is asked for.
                if (myRequest.HttpMethod == Method.OPTIONS.ToString())
                {
                    myResponse.WithCORS().AsText("", "text/html");
                    return true;
                }
                else
                {
                    // RawUrl includes the query string. Lowering it here lets every later
                    // comparison ignore the case of the incoming path, provided the list entries
                    // are lowered too or are already lower-case.
                    string route = myRequest.RawUrl.ToLower();
                    List<string> AllowedGetRoute = new();
                    string[] displayRouteArray = { "/dual", "/kiosk", "/kds" };
                    AllowedGetRoute.AddRange(displayRouteArray);
                    // Requests of any method whose path starts with /dual, /kiosk or /kds are
                    // first offered to SendPages, for example /kiosk/menu. If no page comes back,
                    // or the lookup throws, the request continues into the allow lists instead of
                    // being rejected here.
                    if (AllowedGetRoute.Any(word => route.StartsWith(word)))
                    {
                        try
                        {
                            string myPage = Service.FilesResponse.SendPages(myRequest);
                            if (!string.IsNullOrEmpty(myPage))
                            {
                                myResponse.WithCORS().AsFile(myRequest, myPage);
                                return true;
                            }

                        }
                        catch { }

                    }
                    // GET requests under these prefixes pass without a token. Some entries contain
                    // upper-case letters, so each entry is lowered before comparing. For example,
                    // "/v1/orders/OrderQueues" becomes "/v1/orders/orderqueues" and matches a GET
                    // to "/v1/orders/orderqueues?since=1". The two entries ending in "filter?"
                    // match only when a query string follows the path.
                    List<string> allowedInMaintenance = new();
                    string[] allowedMaintenance = { "/v1/user/user/filter?","/v1/user/admin/filter?", "/v1/orders/orderlocker/","/v1/orders/OrderQueues", "/v1/cache/", "/v1/setting/", "/v1/systemsetting/", "/v1/common/", "/v1/menus/", "/v1/promotions/", "/v1/synconlineorder/", "/v1/ThirdPartyPayments/", "/v1/WareHouse/", "/v1/orders/orderkdsdisplay", "/v1/orders/orderkdsitemdisplay", "/v1/orders/orderkdsitemadditionaldisplay", "/v1/orders/ordersync" };
                    allowedInMaintenance.AddRange(allowedMaintenance);
                    if (allowedInMaintenance.Any(r => route.StartsWith(r.ToLower())) && myRequest.HttpMethod == Method.GET.ToString())
                    {
                        return false;
                    }
                    else
                    {
                        // POST requests to the KDS display, order sync and batch notification
                        // prefixes also skip the token check. The same paths sent with a method
                        // that no list names go on to the exact-match and token checks.
                        List<string> allowedMethod = new();
                        string[] allowedMethodArea = { "/v1/orders/orderkdsdisplay", "/v1/orders/orderkdsitemdisplay", "/v1/orders/orderkdsitemadditionaldisplay", "/v1/orders/ordersync","/v1/common/batchnotification" };
                        allowedMethod.AddRange(allowedMethodArea);
                        if (allowedMethod.Any(r => route.StartsWith(r.ToLower())) && myRequest.HttpMethod == Method.POST.ToString())
                        {
                            return false;
                        }
                        else
                        {
                            // DELETE passes without a token only for paths starting with
                            // /v1/print/printkds. Any other DELETE reaches the token check.
                            List<string> allowedDelete = new();
                            string[] allowedDeleteArea = { "/v1/print/printkds" };
                            allowedDelete.AddRange(allowedDeleteArea);
                            if (allowedDelete.Any(r => route.StartsWith(r.ToLower())) && myRequest.HttpMethod == Method.DELETE.ToString())
                            {
                                return false;
                            }
                            else
                            {
                                // Unlike the prefix lists above, this list is matched with
                                // Contains, so the whole lowered RawUrl must equal an entry
                                // exactly. "/v1/user/login" passes, but "/v1/user/login?lang=en"
                                // or a trailing slash does not, and goes on to need a token. For
                                // the same reason "/" admits only the bare root path.
                                List<string> nonAuthenticationRoute = new();
                                string[] routesArea = { "/", "/v1/user/login","/v1/user/adminlogin", "/v1/user/driver", "/v1/common/clockinout", "/v1/orders/orderqueues", "/v1/common/batchnotification" };
                                nonAuthenticationRoute.AddRange(routesArea);

                                if (nonAuthenticationRoute.Contains(route.ToLower()))
                                {
                                    return false;
                                }
                                else
                                {
                                    try
                                    {
                                        // Everything from here on needs an Authorization header. A
                                        // missing or empty header gets a 400 reply with the text
                                        // "No Token", and the request stops.
                                        string Token = myRequest.Headers.Get("Authorization");

                                        if (string.IsNullOrEmpty(Token))
                                        {
                                            myResponse.WithContentType("application/json")
                                            .WithCORS()
                                            .WithCode(HttpStatusCode.BadRequest)
                                            .AsText("No Token", "text/html");
                                            return true;
                                        }

                                        // JWT_Token supplies both the user id and a tag from the
                                        // same header value, and the tag decides which token table
                                        // is consulted. An exception thrown while reading the
                                        // token, parsing the id or running the query lands in the
                                        // catch branch below.
                                        string userid = JWT_Token.GetToken(Token);
                                        string type = JWT_Token.GetTag(Token);

                                        // A "user" tag passes when PersonalAccessToken has at
                                        // least one row whose TokenableId equals the id, parsed as
                                        // an unsigned 64-bit number.
                                        if (type == "user")
                                        {
                                            if (MySqlORM.DB.Queryable<PersonalAccessToken>().Where(tk => tk.TokenableId == ulong.Parse(userid)).Any())
                                            {
                                                return false;
                                            }
                                        }

                                        // An "admin" tag is checked the same way against
                                        // AdminAccessToken. Any other tag, or an id with no row in
                                        // its table, falls through to the 400 "User Not Found"
                                        // reply below.
                                        if (type == "admin")
                                        {
                                            if (MySqlORM.DB.Queryable<AdminAccessToken>().Where(tk => tk.TokenableId == ulong.Parse(userid)).Any())
                                            {
                                                return false;
                                            }
                                        }

                                        myResponse.WithContentType("application/json")
                                            .WithCORS()
                                            .WithCode(HttpStatusCode.BadRequest)
                                            .AsText("User Not Found", "text/html");
                                        return true;
                                    }
                                    catch (Exception ex)
                                    {
                                        // On an exception the status is set to 400. The exception
                                        // message then goes out through GZipResponse, which
                                        // compresses it and adds the Content-Encoding header, so
                                        // this reply is gzip-encoded while the other 400 replies
                                        // are plain text.
                                        myResponse.WithContentType("application/json")
                                            .WithCORS()
                                            .WithCode(HttpStatusCode.BadRequest);
                                        GZipResponse(ex.Message, myRequest, myResponse);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }

            };
        }

        /// <summary>
        /// Extra payload that NotifyClient copies into WebSocketOrder.Extra. It is read inside the
        /// background task, so the value present when that task runs is the one sent. Set it before
        /// calling NotifyClient.
        /// </summary>
        protected object WebSocketExtraData { get; set; }
        /// <summary>
        /// Builds a WebSocketOrder message for one order or table and sends it as JSON to the
        /// socket server named in the app settings. The work runs on a thread-pool task, so the
        /// call returns before anything is sent and the caller gets no result back. Send failures
        /// are only written to the console.
        /// </summary>
        protected void NotifyClient(ulong OrderId = 0, uint? TableId = null, uint operatorID = 0, int code = 1)
        {
            Task.Run(() =>
            {
                // When server_address contains "localhost", that substring is replaced by the
                // local IP returned by IpHelper. If no IP comes back, the configured address is
                // used unchanged.
                string address = ConfigurationManager.AppSettings["server_address"];
                if (address.Contains("localhost"))
                {
                    string LocalAddress = IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(LocalAddress))
                    {
                        address = address.Replace("localhost", LocalAddress);
                    }
                }
                // The socket_port setting must hold an integer, because it is parsed with
                // int.Parse.
                int Port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);

                // Code defaults to 1, and Message is always "Ok". The payload carries the order
                // id, the table id (which may be null), the operator id and the current
                // WebSocketExtraData.
                SocketMessage Msg = new SocketMessage();

                WebSocketOrder Order = new WebSocketOrder();
                Order.OrderId = OrderId;
                Order.TableId = TableId;
                Order.OperatorId = operatorID;
                Order.Extra = WebSocketExtraData;
                Msg.Code = code;
                Msg.Message = "Ok";
                Msg.Data = Order;

                string data = SerializeData(Msg);

                try
                {
                    // A new connection is opened for each notification and disposed by the using
                    // declaration right after the single Send call.
                    using var listener = new ConnectedSocket(address, Port);

                    listener.Send(data);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            });
            
        }

        /// <summary>
        /// Overload that sends a list of ids as Data together with an Alarm flag, instead of a
        /// single order. Address resolution, background execution and console-only error reporting
        /// are the same as in the other overload.
        /// </summary>
        protected void NotifyClient(List<ulong> data = null, int code = 1, bool alarm = false)
        {
            Task.Run(() =>
            {
                string address = ConfigurationManager.AppSettings["server_address"];
                if (address.Contains("localhost"))
                {
                    string LocalAddress = IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(LocalAddress))
                    {
                        address = address.Replace("localhost", LocalAddress);
                    }
                }
                int Port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);

                SocketMessage Msg = new SocketMessage();

                Msg.Code = code;
                Msg.Message = "Ok";
                // The default null list is passed through as is, so Newtonsoft serializes Data as
                // JSON null.
                Msg.Data = data;
                Msg.Alarm = alarm;

                string _data = SerializeData(Msg);

                try
                {
                    using var listener = new ConnectedSocket(address, Port);
                    listener.Send(_data);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            });
            
        }
        /// <summary>
        /// Derives a route path from the runtime type name: dots become slashes, the namespace head
        /// is cut off and the result is lowered. For a type named ralnoTia.Routes.V1.Orders the
        /// steps give ralnoTia/Routes/V1/Orders, then /V1/Orders, then /v1/orders. The Replace is
        /// case-sensitive and runs before ToLower, so only the exact spelling "ralnoTia/Routes" is
        /// removed.
        /// </summary>
        public string GetRoutePath(object obj)
        {
            return obj.GetType().FullName.Replace(".", "/").Replace("ralnoTia/Routes", "").ToLower();
        }
        /// <summary>
        /// Encodes the string as UTF-8, gzips it in memory and writes it as the response body with
        /// Content-Encoding set to gzip. Clients that honour that header therefore see the original
        /// text.
        /// </summary>
        protected void GZipResponse(string json, HttpListenerRequest myRequest, HttpListenerResponse myResponse)
        {
            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(json);
            using (MemoryStream msi = new MemoryStream())
            {
                // leaveOpen is true so that the MemoryStream stays usable after the GZipStream is
                // disposed. Disposing the GZipStream is what flushes the last compressed block and
                // the footer, so ToArray must come after this using block.
                using (GZipStream gs = new GZipStream(msi, CompressionMode.Compress, true))
                {
                    gs.Write(dataBytes, 0, dataBytes.Length);
                }
                dataBytes = msi.ToArray();
            }
            // The body is sent with content type "octet/stream". Any status, CORS or other headers
            // must already be set on myResponse by the caller, as the catch branch of the Before
            // hook does.
            myResponse.WithHeader("Content-Encoding", "gzip")
                               .AsBytes(myRequest, dataBytes, "octet/stream");
        }


        /// <summary>
        /// Thin wrapper over Newtonsoft's JsonConvert.SerializeObject with default settings. Both
        /// NotifyClient overloads use it to build the socket message text.
        /// </summary>
        protected string SerializeData(object Value)
        {
            return JsonConvert.SerializeObject(Value);
        }

        /// <summary>
        /// Builds the full menu tree for one group. Each cached category with this GroupId gets its
        /// translations, special hours, first course, items and category-level modifiers. All reads
        /// come from the caches, so the result reflects whatever MenuListCache holds at call time.
        /// </summary>
        protected List<MenuCategories> GetCategory(uint groupId)
        {
            List<MenuCategories> modyList = new();


            List<MenuCategories> categories = MenuListCache.MenuCategories.FindAll(c => c.GroupId == groupId);
            bool s_alpha = false;

            // The "Sort Alphabetically" option switches the item order. It counts as on only when
            // an option with that exact title exists and its Status is 1. Otherwise items are
            // ordered by Sort.
            SettingConfigOptions setting_alpha = SettingListCache.SettingConfigOptions.Where(t => t.Title == "Sort Alphabetically").FirstOrDefault();
            if (setting_alpha != null && (int?)setting_alpha.Status == 1) { s_alpha = true; }

            foreach (MenuCategories _category in categories)
            {
                if (_category != null)
                {
                    // Language and SpecialHour are written onto the cached category itself before
                    // MapperCopy. The copy inherits them, and the cache entry also keeps the
                    // latest values.
                    _category.Language = (CommonCache.LanguageList.Where(c => c.RefId == _category.Id && c.FormSlug == (int)Enum.FormSlug.Types.Category)).ToList();
                    _category.SpecialHour = MenuListCache.MenuCategoryToSpecialHour.Where(i => i.CategoryId == _category.Id).ToList();
                    MenuCategories MyCategory = HelperFunctions.MapperCopy<MenuCategories, MenuCategories>(_category);
                    List<MenuCategoriesToItems> ctis = MenuListCache.MenuCategoriesToItems.FindAll(cti => cti.CategoryId == MyCategory.Id);
                    // Find returns the first course whose CategoryId matches, or null when there
                    // is none.
                    MyCategory.MenuCourses = MenuListCache.MenuCourse.Find(m => m.CategoryId == _category.Id);

                    List<MenuCategoryToModifies> mctm = MenuListCache.MenuCategoryToModifies.FindAll(ctm => ctm.CategoryId == MyCategory.Id);
                    if (ctis.Any())
                    {
                        List<MenuItems> items = GetItems(ctis);
                        if (items.Any())
                        {
                            // Alphabetical mode trims each name, treats a null name as empty and
                            // ignores case, so " beef", "Apple" and "carrot" sort as Apple, beef,
                            // carrot. GetItems already orders by Sort, so the else branch keeps
                            // that order.
                            if (s_alpha) { MyCategory.Items = items.OrderBy(x => (x.Name ?? string.Empty).Trim(), StringComparer.OrdinalIgnoreCase).ToList(); } else { MyCategory.Items = items.OrderBy(x => x.Sort).ToList(); }
                        }
                    }

                    // Items and Modifies are assigned only for non-empty results. When a result is
                    // empty, the copy keeps whatever value MapperCopy carried over from the cached
                    // category.
                    if (mctm.Any())
                    {
                        List<ModifyItems> modifies = GetModifies(mctm);
                        if (modifies.Any())
                        {
                            MyCategory.Modifies = modifies;
                        }
                    }

                    // Null entries in the cached list are skipped. Every other matching category
                    // is added, even one with no items or modifiers.
                    modyList.Add(MyCategory);
                }
            }

            List<MenuCategories> menuCategories = modyList;
            return menuCategories;
        }

        /// <summary>
        /// Resolves category-to-modifier links to cached ModifyItems. Language and Printers are
        /// written to the cached objects directly, and those same instances are returned, so
        /// callers and later cache readers share the changes. Links whose modifier is not cached
        /// are skipped.
        /// </summary>
        private List<ModifyItems> GetModifies(List<MenuCategoryToModifies> mctm)
        {
            List<ModifyItems> modyList = new();

            foreach (MenuCategoryToModifies m in mctm)
            {
                ModifyItems result = MenuListCache.ModifyItems.Find(modify => modify.Id == m.ModifyId);
                if (result != null)
                {
                    result.Language = (CommonCache.LanguageList.Where(l => l.RefId == result.Id && l.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();
                    List<SettingPrinterLists> printerList = new();
                    // Printers are looked up only when Print equals 1. Otherwise Printers is set
                    // to an empty list, which replaces any earlier value on the cached object.
                    // Printer links with no matching SettingPrinterLists entry are dropped.
                    if (result.Print == 1)
                    {
                        List<ModifyItemToPrinters> printerCache = MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == result.Id);
                        if (printerCache.Any())
                        {
                            foreach (ModifyItemToPrinters printer in printerCache)
                            {
                                SettingPrinterLists _printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                if (_printer != null) { printerList.Add(_printer); }
                            }
                        }
                    }
                    result.Printers = printerList;
                    modyList.Add(result);
                }
            }
            return modyList;
        }
        /// <summary>
        /// Lighter variant of GetCategory that returns the cached category objects themselves, with
        /// modifiers attached and Items set to null. No copy is made, so these writes change the
        /// entries in MenuListCache.MenuCategories. A later GetCategory copy of the same category
        /// therefore starts from Items being null.
        /// </summary>
        protected List<MenuCategories> GetCategoryOnly(uint groupId)
        {

            List<MenuCategories> modyList = new();
            List<MenuCategories> categories = MenuListCache.MenuCategories.FindAll(c => c.GroupId == groupId);
            foreach (MenuCategories category in categories)
            {
                List<MenuCategoryToModifies> mctm = MenuListCache.MenuCategoryToModifies.FindAll(ctm => ctm.CategoryId == category.Id);
                if (mctm.Any())
                {
                    List<ModifyItems> modifies = GetModifies(mctm);
                    if (modifies.Any())
                    {
                        category.Modifies = modifies;
                    }
                }
                category.Items = null;
                modyList.Add(category);
            }


            List<MenuCategories> menuCategories = modyList;
            return menuCategories;
        }
        /// <summary>
        /// Enriches one item, looked up by id in the cache, and returns a copy with printer links,
        /// modifiers, sections and variants. Returns null when the id is not cached. Unlike the
        /// list overloads, it fills neither Language nor ITC.
        /// </summary>
        protected MenuItems GetItems(MenuItems items)
        {
            MenuItems Item = MenuListCache.MenuItems.Find(i => i.Id == items.Id);
            if (Item == null) return null;
            // GetHappHour writes HappyHour onto the cached instance before the copy is made, so
            // MyItem carries it.
            Item = GetHappHour(Item);
            MenuItems MyItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(Item);
            List<MenuItemToPrinters> itps = GetItemPrinter(MyItem);
            if (itps.Any())
            {
                MyItem.ITP = itps;
            }
            List<ModifyItems> modifies = GetItemModifies(MyItem);
            if (modifies.Any())
            {
                MyItem.Modifies = modifies;
            }
            List<MenuSections> sections = GetItemSections(MyItem);
            if (sections.Any())
            {
                MyItem.Sections = sections;
            }
            List<MenuItemVariants> variants = GetItemVariants(MyItem);
            if (variants.Any())
            {
                MyItem.VariantLists = variants;
            }
            return MyItem;
        }
        /// <summary>
        /// List overload that keeps the input order and skips ids missing from the cache. It also
        /// fills ITC with every category link of the item. Only the Id of each input item is read.
        /// </summary>
        protected List<MenuItems> GetItems(List<MenuItems> items)
        {
            List<MenuItems> myItems = new();

            foreach (MenuItems _item in items)
            {
                MenuItems Item = MenuListCache.MenuItems.Find(i => i.Id == _item.Id);
                if (Item == null) continue;
                Item = GetHappHour(Item);
                // Language is written onto the cached item before MapperCopy, so the copy includes
                // the translations.
                Item.Language = (CommonCache.LanguageList.Where(c => c.RefId == Item.Id && c.FormSlug == (int)Enum.FormSlug.Types.Item)).ToList();
                MenuItems MyItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(Item);
                List<MenuCategoriesToItems> ctis = GetItemCategory(MyItem);
                if (ctis.Any())
                {
                    MyItem.ITC = ctis;
                }
                List<MenuItemToPrinters> itps = GetItemPrinter(MyItem);
                if (itps.Any())
                {
                    MyItem.ITP = itps;
                }
                List<ModifyItems> modifies = GetItemModifies(MyItem);
                if (modifies.Any())
                {
                    MyItem.Modifies = modifies;
                }
                List<MenuSections> sections = GetItemSections(MyItem);
                if (sections.Any())
                {
                    MyItem.Sections = sections;
                }
                List<MenuItemVariants> variants = GetItemVariants(MyItem);
                if (variants.Any())
                {
                    MyItem.VariantLists = variants;
                }
                myItems.Add(MyItem);
            }
            return myItems;
        }

        /// <summary>
        /// Resolves a category's item links to enriched item copies and returns them ordered by
        /// Sort. OrderBy is stable, so items with equal Sort stay in link order. Links whose item
        /// is not cached are skipped, and ITC is not filled here.
        /// </summary>
        protected List<MenuItems> GetItems(List<MenuCategoriesToItems> ctis)
        {
            List<MenuItems> myItems = new();
            foreach (MenuCategoriesToItems cti in ctis)
            {
                MenuItems Item = MenuListCache.MenuItems.Find(i => i.Id == cti.ItemId);
                if (Item == null) continue;
                Item = GetHappHour(Item);
                Item.Language = (CommonCache.LanguageList.Where(c => c.RefId == Item.Id && c.FormSlug == (int)Enum.FormSlug.Types.Item)).ToList();
                MenuItems MyItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(Item);
                List<MenuItemToPrinters> itps = GetItemPrinter(MyItem);
                if (itps.Any())
                {
                    MyItem.ITP = itps;
                }
                List<ModifyItems> modifies = GetItemModifies(MyItem);
                if (modifies.Any())
                {
                    MyItem.Modifies = modifies;
                }
                List<MenuSections> sections = GetItemSections(MyItem);
                if (sections.Any())
                {
                    MyItem.Sections = sections;
                }
                List<MenuItemVariants> variants = GetItemVariants(MyItem);
                if (variants.Any())
                {
                    MyItem.VariantLists = variants;
                }
                myItems.Add(MyItem);
            }
            List<MenuItems> items = myItems.OrderBy(item => item.Sort).ToList();
            return items;
        }

        /// <summary>
        /// Sets Language on each cached variant of the item and returns them. The list is new, but
        /// its elements are the cache's own instances.
        /// </summary>
        protected List<MenuItemVariants> GetItemVariants(MenuItems Item)
        {
            List<MenuItemVariants> variants = MenuListCache.MenuItemVariants.FindAll(v => v.ItemId == Item.Id);
            List<MenuItemVariants> myVariants = new();
            foreach (MenuItemVariants item in variants)
            {
                item.Language = (CommonCache.LanguageList.Where(c => c.RefId == item.Id && c.FormSlug == (int)Enum.FormSlug.Types.Variants)).ToList();
                myVariants.Add(item);
            }

            List<MenuItemVariants> menuItemVariants = myVariants;
            return menuItemVariants;
        }
        /// <summary>
        /// Returns every cached category link for the item, possibly an empty list. The list
        /// overload of GetItems stores a non-empty result in ITC.
        /// </summary>
        protected List<MenuCategoriesToItems> GetItemCategory(MenuItems Item)
        {
            List<MenuCategoriesToItems> itc = MenuListCache.MenuCategoriesToItems.FindAll(c => c.ItemId == Item.Id);
            return itc;
        }
        /// <summary>
        /// Returns the item's cached printer links as a new list, which is empty when there are
        /// none. Callers store a non-empty result in ITP.
        /// </summary>
        protected List<MenuItemToPrinters> GetItemPrinter(MenuItems Item)
        {
            List<MenuItemToPrinters> itp = MenuListCache.MenuItemToPrinters.FindAll(p => p.ItemId == Item.Id);
            return itp;
        }
        /// <summary>
        /// Builds per-item modifier copies. Each MenuItemToModifies link is resolved to its cached
        /// modifier, which is copied and given the link's Selected and Sort values as Selected and
        /// MSort. The same modifier can therefore carry different defaults and order under
        /// different items. Links to missing modifiers are skipped.
        /// </summary>
        protected List<ModifyItems> GetItemModifies(MenuItems Item)
        {
            List<MenuItemToModifies> itms = MenuListCache.MenuItemToModifies.FindAll(m => m.ItemId == Item.Id);
            List<ModifyItems> modyList = new();
            foreach (MenuItemToModifies itm in itms)
            {
                ModifyItems modify = MenuListCache.ModifyItems.Find(m => m.Id == itm.ModifyId);
                if (modify == null) { continue; }
                modify.Language = (CommonCache.LanguageList.Where(c => c.RefId == modify.Id && c.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();
                ModifyItems MyModify = new();
                MyModify = HelperFunctions.MapperCopy<ModifyItems, ModifyItems>(modify);
                MyModify.Selected = itm.Selected;
                MyModify.MSort = itm.Sort;
                // Unlike GetModifies, printers are gathered whatever the Print flag says. When the
                // modifier has no printer links, Printers is left as copied.
                List<ModifyItemToPrinters> printerCache = MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == MyModify.Id);
                if (printerCache.Any())
                {
                    List<SettingPrinterLists> printerList = new();
                    foreach (ModifyItemToPrinters printer in printerCache)
                    {
                        SettingPrinterLists _printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                        if (_printer != null) printerList.Add(_printer);
                    }
                    MyModify.Printers = printerList;
                }
                modyList.Add(MyModify);
            }
            return modyList;
        }
        /// <summary>
        /// Re-reads each given modifier from the cache by Id and returns enriched copies with
        /// Language and Printers. Only Id is read from the input objects. Ids that are not in the
        /// cache are dropped.
        /// </summary>
        protected List<ModifyItems> GetModifyItems(List<ModifyItems> modifies)
        {
            List<ModifyItems> modyList = new();
            foreach (ModifyItems itm in modifies)
            {
                ModifyItems modify = MenuListCache.ModifyItems.Find(m => m.Id == itm.Id);
                if (modify == null) { continue; }
                modify.Language = (CommonCache.LanguageList.Where(c => c.RefId == modify.Id && c.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();
                ModifyItems MyModify = new();
                MyModify = HelperFunctions.MapperCopy<ModifyItems, ModifyItems>(modify);
                List<ModifyItemToPrinters> printerCache = MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == MyModify.Id);
                if (printerCache.Any())
                {
                    List<SettingPrinterLists> printerList = new();
                    foreach (ModifyItemToPrinters printer in printerCache)
                    {
                        SettingPrinterLists _printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                        if (_printer != null) printerList.Add(_printer);
                    }
                    MyModify.Printers = printerList;
                }
                modyList.Add(MyModify);
            }
            return modyList;
        }
        /// <summary>
        /// For each non-null modifier category, sets Language on the passed object and attaches
        /// enriched copies of all cached modifiers whose CategoryId matches. The returned list
        /// holds the caller's own category objects, so the input elements are changed in place.
        /// Null entries are omitted.
        /// </summary>
        protected List<ModifyCategories> GetModifyItems(List<ModifyCategories> categories)
        {
            List<ModifyCategories> modyList = new();
            foreach (ModifyCategories category in categories)
            {
                ModifyCategories MyCategory = new ModifyCategories();
                if (category != null)
                {
                    category.Language = (CommonCache.LanguageList.Where(c => c.RefId == category.Id && c.FormSlug == (int)Enum.FormSlug.Types.ModifyCategory)).ToList();
                    // MyCategory starts as a new object but is replaced here by the input
                    // instance. Everything below writes to the caller's object.
                    MyCategory = category;
                    List<ModifyItems> modifies = MenuListCache.ModifyItems.FindAll(m => m.CategoryId == MyCategory.Id);
                    List<ModifyItems> myModifies = GetModifyItems(modifies);
                    if (myModifies.Any())
                    {
                        MyCategory.ModifyItemLists = myModifies;
                    }
                    modyList.Add(MyCategory);
                }
            }
            List<ModifyCategories> modifyCategories = modyList;
            return modifyCategories;
        }
        /// <summary>
        /// Expands each requested section from the cache into its items and modifiers, with prices
        /// and printers resolved. Only Id is read from the input, and sections missing from the
        /// cache are skipped. The returned sections are the cached instances themselves, so
        /// Language, SectionItemLists and SectionModifyLists are written onto
        /// MenuListCache.MenuSections entries.
        /// </summary>
        protected List<MenuSections> GetSections(List<MenuSections> sectionList)
        {
            List<MenuSections> mySections = new();
            foreach (MenuSections mySection in sectionList)
            {
                MenuSections section = MenuListCache.MenuSections.Find(m => m.Id == mySection.Id);
                if (section == null) { continue; }
                MenuSections Section = new();
                section.Language = (CommonCache.LanguageList.Where(c => c.RefId == section.Id && c.FormSlug == (int)Enum.FormSlug.Types.Section)).ToList();
                if (section != null)
                {
                    Section = section;
                    List<MenuSectionItems> sitms = MenuListCache.MenuSectionItems.FindAll(si => si.SectionId == section.Id);
                    List<MenuSectionModifies> sms = MenuListCache.MenuSectionModifies.FindAll(sm => sm.SectionId == section.Id);
                    List<MenuSectionItems> sectionItems = new();
                    if (sitms.Any())
                    {
                        foreach (MenuSectionItems item in sitms)
                        {
                            MenuItems _myItem = MenuListCache.MenuItems.Find(si => si.Id == item.ItemId);
                            if (_myItem == null) { continue; }
                            _myItem.Language = (CommonCache.LanguageList.Where(c => c.RefId == _myItem.Id && c.FormSlug == (int)Enum.FormSlug.Types.Item)).ToList();
                            MenuItems myItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(_myItem);
                            MenuSectionItems sItem = new();
                            sItem = HelperFunctions.MapperCopy<MenuSectionItems, MenuSectionItems>(item);
                            // PriceActive 0 means the section row takes the item's own price. With
                            // an item price of 5 and a section price of 3, PriceActive 0 yields 5,
                            // and any other value keeps 3. sItem is a copy, so the cached section
                            // row keeps its stored price.
                            if (myItem != null && item.PriceActive == 0)
                            {
                                sItem.Price = myItem.Price;
                            }
                            // Printers for a section item come from MenuItemToPrinters, resolved
                            // to SettingPrinterLists, and are set on the item copy. Unresolved
                            // printer ids are dropped.
                            List<MenuItemToPrinters> printerCache = MenuListCache.MenuItemToPrinters.FindAll(p => p.ItemId == myItem.Id);
                            if (printerCache.Any())
                            {
                                List<SettingPrinterLists> printerList = new();
                                foreach (MenuItemToPrinters printer in printerCache)
                                {
                                    SettingPrinterLists _printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                    if (_printer != null) printerList.Add(_printer);
                                }
                                myItem.Printers = printerList;
                            }
                            sItem.Item = myItem;
                            sectionItems.Add(sItem);
                        }

                        // SectionItemLists is set only when the section has item rows. If every
                        // row is skipped, an empty list is still assigned.
                        Section.SectionItemLists = sectionItems;
                    }
                    List<MenuSectionModifies> sectionModifies = new();
                    if (sms.Any())
                    {
                        foreach (MenuSectionModifies modify in sms)
                        {
                            // MenuSectionModifies.ItemId is matched against ModifyItems.Id, so it
                            // identifies the modifier rather than a menu item.
                            ModifyItems _myModify = MenuListCache.ModifyItems.Find(sm => sm.Id == modify.ItemId);
                            if (_myModify == null) { continue; }
                            _myModify.Language = (CommonCache.LanguageList.Where(c => c.RefId == _myModify.Id && c.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();
                            ModifyItems myModify = HelperFunctions.MapperCopy<ModifyItems, ModifyItems>(_myModify);
                            MenuSectionModifies sModify = new();
                            sModify = HelperFunctions.MapperCopy<MenuSectionModifies, MenuSectionModifies>(modify);
                            // Modifiers follow the same price rule as items: PriceActive 0 copies
                            // the modifier's own price onto the section row, and any other value
                            // keeps the row's price.
                            if (myModify != null && modify.PriceActive == 0)
                            {
                                sModify.Price = myModify.Price;
                            }
                            List<ModifyItemToPrinters> printerCache = MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == myModify.Id);
                            if (printerCache.Any())
                            {
                                List<SettingPrinterLists> printerList = new();
                                foreach (ModifyItemToPrinters printer in printerCache)
                                {
                                    SettingPrinterLists _printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                    if (_printer != null) printerList.Add(_printer);
                                }
                                myModify.Printers = printerList;
                            }
                            sModify.Modify = myModify;
                            sectionModifies.Add(sModify);
                        }
                        Section.SectionModifyLists = sectionModifies;
                    }
                    mySections.Add(Section);
                }
            }
            List<MenuSections> menuSections = mySections;
            return menuSections;
        }


        /// <summary>
        /// Builds the sections attached to one item. Each MenuItemToSections link and its section
        /// are copied, and the link copy is stored as ITS so callers see the per-item link next to
        /// the section data. Items and modifiers are looked up by the link's SectionId and attached
        /// to the copy. The cached section only receives Language.
        /// </summary>
        protected List<MenuSections> GetItemSections(MenuItems Item)
        {
            List<MenuItemToSections> itss = MenuListCache.MenuItemToSections.FindAll(m => m.ItemId == Item.Id);
            List<MenuSections> mySections = new();
            foreach (MenuItemToSections its in itss)
            {
                if (its == null) { continue; }
                MenuItemToSections menuItemToSection = HelperFunctions.MapperCopy<MenuItemToSections, MenuItemToSections>(its);
                MenuSections _section = MenuListCache.MenuSections.Find(m => m.Id == menuItemToSection.SectionId);
                if (_section == null) { continue; }

                _section.Language = (CommonCache.LanguageList.Where(c => c.RefId == _section.Id && c.FormSlug == (int)Enum.FormSlug.Types.Section)).ToList();

                MenuSections Section = HelperFunctions.MapperCopy<MenuSections, MenuSections>(_section);
                Section.ITS = menuItemToSection;
                List<MenuSectionItems> sitms = MenuListCache.MenuSectionItems.FindAll(si => si.SectionId == menuItemToSection.SectionId);
                List<MenuSectionItems> sectionItems = new();
                if (sitms.Any())
                {
                    foreach (MenuSectionItems item in sitms)
                    {
                        if (item == null) { continue; }
                        MenuItems _myItem = MenuListCache.MenuItems.Find(si => si.Id == item.ItemId);
                        if (_myItem == null) { continue; }
                        _myItem.Language = (CommonCache.LanguageList.Where(c => c.RefId == _myItem.Id && c.FormSlug == (int)Enum.FormSlug.Types.Item)).ToList();
                        MenuItems MyItem = new();
                        MyItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(_myItem);
                        MenuSectionItems sItem = new();
                        sItem = HelperFunctions.MapperCopy<MenuSectionItems, MenuSectionItems>(item);
                        // The check reads PriceActive from the copied row, which holds the same
                        // value as the cached row. A PriceActive of 0 again means the item's own
                        // price replaces the section price.
                        if (sItem.PriceActive == 0)
                        {
                            sItem.Price = MyItem.Price;
                        }
                        List<MenuItemToPrinters> printerCache = MenuListCache.MenuItemToPrinters.FindAll(p => p.ItemId == MyItem.Id);
                        if (printerCache.Any())
                        {
                            List<SettingPrinterLists> printerList = new();
                            foreach (MenuItemToPrinters printer in printerCache)
                            {
                                SettingPrinterLists _printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                if (_printer != null) printerList.Add(_printer);
                            }
                            MyItem.Printers = printerList;
                        }
                        sItem.Item = MyItem;
                        sectionItems.Add(sItem);
                    }

                    Section.SectionItemLists = sectionItems;
                }
                // Modifier rows are found by the link's SectionId as well, so two items that share
                // a section get equal modifier lists on separate copies.
                List<MenuSectionModifies> sms = MenuListCache.MenuSectionModifies.FindAll(sm => sm.SectionId == menuItemToSection.SectionId);
                List<MenuSectionModifies> sectionModifies = new();
                if (sms.Any())
                {
                    foreach (MenuSectionModifies modify in sms)
                    {
                        if (modify == null) { continue; }
                        ModifyItems _myModify = MenuListCache.ModifyItems.Find(sm => sm.Id == modify.ItemId);
                        if (_myModify == null) { continue; }
                        _myModify.Language = (CommonCache.LanguageList.Where(c => c.RefId == _myModify.Id && c.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();
                        ModifyItems myModify = HelperFunctions.MapperCopy<ModifyItems, ModifyItems>(_myModify);
                        MenuSectionModifies sModify = new();
                        sModify = HelperFunctions.MapperCopy<MenuSectionModifies, MenuSectionModifies>(modify);
                        if (modify.PriceActive == 0)
                        {
                            sModify.Price = myModify.Price;
                        }
                        ModifyItems MyModifyItems = new();
                        MyModifyItems = myModify;
                        // Printers land on the modifier copy that sModify.Modify points to.
                        List<ModifyItemToPrinters> printerCache = MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == MyModifyItems.Id);
                        if (printerCache.Any())
                        {
                            List<SettingPrinterLists> printerList = new();
                            foreach (ModifyItemToPrinters printer in printerCache)
                            {
                                SettingPrinterLists _printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == printer.PrinterId);
                                if (_printer != null) printerList.Add(_printer);
                            }
                            MyModifyItems.Printers = printerList;
                        }
                        sModify.Modify = MyModifyItems;
                        sectionModifies.Add(sModify);
                    }
                    Section.SectionModifyLists = sectionModifies;
                }
                mySections.Add(Section);
            }
            List<MenuSections> menuSections = mySections;
            return menuSections;
        }

        /// <summary>
        /// Database counterpart of the list GetItems overload. Each item and every related row is
        /// read with its own query through MySqlORM.DB instead of MenuListCache, while translations
        /// and happy-hour links still come from the caches. Input order is kept, ids with no row
        /// are skipped, and ITC is filled.
        /// </summary>
        protected List<MenuItems> GetDBItems(List<MenuItems> items)
        {
            List<MenuItems> myItems = new();

            foreach (MenuItems _item in items)
            {
                // A null from ToOne is treated as no matching row and the item is skipped.
                MenuItems Item = MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == _item.Id).ToOne();
                if (Item == null) continue;
                Item.Language = (CommonCache.LanguageList.Where(c => c.RefId == Item.Id && c.FormSlug == (int)Enum.FormSlug.Types.Item)).ToList();
                Item = GetHappHour(Item);
                MenuItems MyItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(Item);
                List<MenuCategoriesToItems> ctis = GetDBItemCategory(MyItem);
                if (ctis.Any())
                {
                    MyItem.ITC = ctis;
                }
                List<MenuItemToPrinters> itps = GetDBItemPrinter(MyItem);
                if (itps.Any())
                {
                    MyItem.ITP = itps;
                }
                List<ModifyItems> modifies = GetDBItemModifies(MyItem);
                if (modifies.Any())
                {
                    MyItem.Modifies = modifies;
                }
                List<MenuSections> sections = GetDBItemSections(MyItem);
                if (sections.Any())
                {
                    MyItem.Sections = sections;
                }
                List<MenuItemVariants> variants = GetDBItemVariants(MyItem);
                if (variants.Any())
                {
                    MyItem.VariantLists = variants;
                }
                myItems.Add(MyItem);
            }
            return myItems;
        }
        /// <summary>
        /// Category-link variant of GetDBItems: it runs the same per-item queries and does not fill
        /// ITC. Unlike the cached GetItems overload, it does not re-sort by Sort, so items follow
        /// the order of ctis.
        /// </summary>
        protected List<MenuItems> GetDBItems(List<MenuCategoriesToItems> ctis)
        {
            List<MenuItems> myItems = new();
            foreach (MenuCategoriesToItems cti in ctis)
            {
                MenuItems Item = MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == cti.ItemId).ToOne();
                if (Item == null) continue;
                Item.Language = (CommonCache.LanguageList.Where(c => c.RefId == Item.Id && c.FormSlug == (int)Enum.FormSlug.Types.Item)).ToList();
                Item = GetHappHour(Item);
                MenuItems MyItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(Item);
                List<MenuItemToPrinters> itps = GetDBItemPrinter(MyItem);
                if (itps.Any())
                {
                    MyItem.ITP = itps;
                }
                List<ModifyItems> modifies = GetDBItemModifies(MyItem);
                if (modifies.Any())
                {
                    MyItem.Modifies = modifies;
                }
                List<MenuSections> sections = GetDBItemSections(MyItem);
                if (sections.Any())
                {
                    MyItem.Sections = sections;
                }
                List<MenuItemVariants> variants = GetDBItemVariants(MyItem);
                if (variants.Any())
                {
                    MyItem.VariantLists = variants;
                }
                myItems.Add(MyItem);
            }
            return myItems;
        }

        /// <summary>
        /// Reads the item's variants with one query and sets Language from CommonCache on each row
        /// before returning them.
        /// </summary>
        protected List<MenuItemVariants> GetDBItemVariants(MenuItems Item)
        {

            List<MenuItemVariants> variants = MySqlORM.DB.Select<MenuItemVariants>().Where(v => v.ItemId == Item.Id).ToList();
            List<MenuItemVariants> myVariants = new();
            foreach (MenuItemVariants item in variants)
            {

                item.Language = (CommonCache.LanguageList.Where(c => c.RefId == item.Id && c.FormSlug == (int)Enum.FormSlug.Types.Variants)).ToList();

                myVariants.Add(item);
            }
            return myVariants;
        }
        /// <summary>
        /// Returns every category link for the item from a query, possibly an empty list.
        /// GetDBItems stores a non-empty result in ITC.
        /// </summary>
        protected List<MenuCategoriesToItems> GetDBItemCategory(MenuItems Item)
        {
            List<MenuCategoriesToItems> itc = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(c => c.ItemId == Item.Id).ToList();
            return itc;
        }
        /// <summary>
        /// Returns the item's printer links from a query. GetDBItems stores a non-empty result in
        /// ITP.
        /// </summary>
        protected List<MenuItemToPrinters> GetDBItemPrinter(MenuItems Item)
        {
            List<MenuItemToPrinters> itp = MySqlORM.DB.Select<MenuItemToPrinters>().Where(p => p.ItemId == Item.Id).ToList();
            return itp;
        }
        /// <summary>
        /// Query-based GetItemModifies. Each link costs one query for the modifier, one for its
        /// printer links and one per printer. Selected and MSort are copied from the link onto each
        /// modifier copy, as in the cached version.
        /// </summary>
        protected List<ModifyItems> GetDBItemModifies(MenuItems Item)
        {
            List<MenuItemToModifies> itms = MySqlORM.DB.Select<MenuItemToModifies>().Where(m => m.ItemId == Item.Id).ToList();
            List<ModifyItems> modyList = new();
            foreach (MenuItemToModifies itm in itms)
            {
                ModifyItems modify = MySqlORM.DB.Select<ModifyItems>().Where(m => m.Id == itm.ModifyId).ToOne();
                if (modify == null) { continue; }
                modify.Language = (CommonCache.LanguageList.Where(c => c.RefId == modify.Id && c.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();
                ModifyItems MyModify = new();
                MyModify = HelperFunctions.MapperCopy<ModifyItems, ModifyItems>(modify);
                MyModify.Selected = itm.Selected;
                MyModify.MSort = itm.Sort;
                List<ModifyItemToPrinters> itps = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(p => p.ItemId == MyModify.Id).ToList();
                if (itps.Any())
                {
                    List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                    foreach (ModifyItemToPrinters printer in itps)
                    {
                        SettingPrinterLists _printer = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                        if (_printer != null) printerList.Add(_printer);
                    }
                    MyModify.Printers = printerList;
                }
                modyList.Add(MyModify);
            }
            return modyList;
        }
        /// <summary>
        /// Query-based GetModifyItems: re-reads each modifier by Id, returns copies with Language
        /// and printers, and drops ids that have no row.
        /// </summary>
        protected List<ModifyItems> GetDBModifyItems(List<ModifyItems> modifies)
        {
            List<ModifyItems> modyList = new();
            foreach (ModifyItems itm in modifies)
            {
                ModifyItems modify = MySqlORM.DB.Select<ModifyItems>().Where(m => m.Id == itm.Id).ToOne();
                if (modify == null) { continue; }
                modify.Language = (CommonCache.LanguageList.Where(c => c.RefId == modify.Id && c.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();
                ModifyItems MyModify = new();
                MyModify = HelperFunctions.MapperCopy<ModifyItems, ModifyItems>(modify);
                List<ModifyItemToPrinters> itps = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(p => p.ItemId == MyModify.Id).ToList();
                if (itps.Any())
                {
                    List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                    foreach (ModifyItemToPrinters printer in itps)
                    {
                        SettingPrinterLists _printer = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                        if (_printer != null) printerList.Add(_printer);
                    }
                    MyModify.Printers = printerList;
                }
                modyList.Add(MyModify);
            }
            return modyList;
        }
        /// <summary>
        /// Query-based expansion of modifier categories. Modifiers are selected by CategoryId and
        /// then each one is re-read inside GetDBModifyItems. The caller's category objects are
        /// changed and returned, and null entries are left out.
        /// </summary>
        protected List<ModifyCategories> GetDBModifyItems(List<ModifyCategories> categories)
        {
            List<ModifyCategories> modyList = new();
            foreach (ModifyCategories category in categories)
            {
                ModifyCategories MyCategory = new ModifyCategories();

                if (category != null)
                {
                    category.Language = (CommonCache.LanguageList.Where(c => c.RefId == category.Id && c.FormSlug == (int)Enum.FormSlug.Types.ModifyCategory)).ToList();
                    MyCategory = category;
                    List<ModifyItems> modifies = MySqlORM.DB.Select<ModifyItems>().Where(m => m.CategoryId == MyCategory.Id).ToList();
                    List<ModifyItems> myModifies = GetDBModifyItems(modifies);
                    if (myModifies.Any())
                    {
                        MyCategory.ModifyItemLists = myModifies;
                    }
                    modyList.Add(MyCategory);
                }
            }
            List<ModifyCategories> modifyCategories = modyList;
            return modifyCategories;
        }
        /// <summary>
        /// Query-based GetSections. Each section, its item and modifier rows, the related items and
        /// modifiers, and their printers are read with separate queries. The same PriceActive rule
        /// applies: 0 copies the base item or modifier price, and anything else keeps the section
        /// row's own price.
        /// </summary>
        protected List<MenuSections> GetDBSections(List<MenuSections> sectionList)
        {
            List<MenuSections> mySections = new();
            foreach (MenuSections mySection in sectionList)
            {
                MenuSections section = MySqlORM.DB.Select<MenuSections>().Where(m => m.Id == mySection.Id).ToOne();
                if (section == null) { continue; }
                MenuSections Section = new();
                if (section != null)
                {
                    Section = section;
                    List<MenuSectionItems> sitms = MySqlORM.DB.Select<MenuSectionItems>().Where(si => si.SectionId == section.Id).ToList();
                    List<MenuSectionModifies> sms = MySqlORM.DB.Select<MenuSectionModifies>().Where(sm => sm.SectionId == section.Id).ToList();
                    List<MenuSectionItems> sectionItems = new();
                    if (sitms.Any())
                    {
                        foreach (MenuSectionItems item in sitms)
                        {
                            MenuItems _myItem = MySqlORM.DB.Select<MenuItems>().Where(si => si.Id == item.ItemId).ToOne();
                            if (_myItem == null) { continue; }
                            _myItem.Language = (CommonCache.LanguageList.Where(c => c.RefId == _myItem.Id && c.FormSlug == (int)Enum.FormSlug.Types.Item)).ToList();
                            MenuItems myItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(_myItem);
                            MenuSectionItems sItem = new();
                            sItem = HelperFunctions.MapperCopy<MenuSectionItems, MenuSectionItems>(item);
                            if (myItem != null && item.PriceActive == 0)
                            {
                                sItem.Price = myItem.Price;
                            }
                            List<MenuItemToPrinters> printerCache = MySqlORM.DB.Select<MenuItemToPrinters>().Where(p => p.ItemId == myItem.Id).ToList();
                            if (printerCache.Any())
                            {
                                List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                                foreach (MenuItemToPrinters printer in printerCache)
                                {
                                    SettingPrinterLists _printer = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                                    if (_printer != null) printerList.Add(_printer);
                                }
                                myItem.Printers = printerList;
                            }
                            sItem.Item = myItem;
                            sectionItems.Add(sItem);
                        }
                        Section.SectionItemLists = sectionItems;
                    }
                    List<MenuSectionModifies> sectionModifies = new();
                    if (sms.Any())
                    {
                        foreach (MenuSectionModifies modify in sms)
                        {
                            ModifyItems _myModify = MySqlORM.DB.Select<ModifyItems>().Where(sm => sm.Id == modify.ItemId).ToOne();
                            if (_myModify == null) { continue; }
                            _myModify.Language = (CommonCache.LanguageList.Where(c => c.RefId == _myModify.Id && c.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();

                            ModifyItems myModify = HelperFunctions.MapperCopy<ModifyItems, ModifyItems>(_myModify);
                            MenuSectionModifies sModify = new();
                            sModify = HelperFunctions.MapperCopy<MenuSectionModifies, MenuSectionModifies>(modify);
                            if (myModify != null && modify.PriceActive == 0)
                            {
                                sModify.Price = myModify.Price;
                            }
                            List<ModifyItemToPrinters> itps = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(p => p.ItemId == myModify.Id).ToList();
                            if (itps.Any())
                            {
                                List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                                foreach (ModifyItemToPrinters printer in itps)
                                {
                                    SettingPrinterLists _printer = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                                    if (_printer != null) printerList.Add(_printer);
                                }
                                myModify.Printers = printerList;
                            }

                            sModify.Modify = myModify;
                            sectionModifies.Add(sModify);
                        }
                        Section.SectionModifyLists = sectionModifies;
                    }
                    mySections.Add(Section);
                }
            }
            List<MenuSections> menuSections = mySections;
            return menuSections;
        }

        /// <summary>
        /// Query-based GetItemSections. Each item-section link is copied into ITS on a copy of the
        /// queried section. Items and modifiers are then filled by SectionId with per-row queries,
        /// using the same price and printer rules as the cached version.
        /// </summary>
        protected List<MenuSections> GetDBItemSections(MenuItems Item)
        {
            List<MenuItemToSections> itss = MySqlORM.DB.Select<MenuItemToSections>().Where(m => m.ItemId == Item.Id).ToList();
            List<MenuSections> mySections = new();
            foreach (MenuItemToSections its in itss)
            {
                if (its == null) { continue; }
                MenuItemToSections menuItemToSection = HelperFunctions.MapperCopy<MenuItemToSections, MenuItemToSections>(its);

                MenuSections _section = MySqlORM.DB.Select<MenuSections>().Where(m => m.Id == menuItemToSection.SectionId).ToOne();
                if (_section == null) { continue; }

                _section.Language = (CommonCache.LanguageList.Where(c => c.RefId == _section.Id && c.FormSlug == (int)Enum.FormSlug.Types.Section)).ToList();

                MenuSections Section = HelperFunctions.MapperCopy<MenuSections, MenuSections>(_section);

                Section.ITS = menuItemToSection;
                List<MenuSectionItems> sitms = MySqlORM.DB.Select<MenuSectionItems>().Where(si => si.SectionId == menuItemToSection.SectionId).ToList();
                List<MenuSectionItems> sectionItems = new();
                if (sitms.Any())
                {
                    foreach (MenuSectionItems item in sitms)
                    {
                        if (item == null) { continue; }
                        MenuItems _myItem = MySqlORM.DB.Select<MenuItems>().Where(si => si.Id == item.ItemId).ToOne();
                        if (_myItem == null) { continue; }
                        _myItem.Language = (CommonCache.LanguageList.Where(c => c.RefId == _myItem.Id && c.FormSlug == (int)Enum.FormSlug.Types.Item)).ToList();

                        MenuItems MyItem = new();
                        MyItem = HelperFunctions.MapperCopy<MenuItems, MenuItems>(_myItem);
                        MenuSectionItems sItem = new();
                        sItem = HelperFunctions.MapperCopy<MenuSectionItems, MenuSectionItems>(item);
                        if (sItem.PriceActive == 0)
                        {
                            sItem.Price = MyItem.Price;
                        }
                        List<MenuItemToPrinters> itps = MySqlORM.DB.Select<MenuItemToPrinters>().Where(p => p.ItemId == MyItem.Id).ToList();
                        if (itps.Any())
                        {
                            List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                            foreach (MenuItemToPrinters printer in itps)
                            {
                                SettingPrinterLists _printer = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                                if (_printer != null) printerList.Add(_printer);
                            }
                            MyItem.Printers = printerList;
                        }
                        sItem.Item = MyItem;
                        sectionItems.Add(sItem);
                    }

                    Section.SectionItemLists = sectionItems;
                }
                List<MenuSectionModifies> sms = MySqlORM.DB.Select<MenuSectionModifies>().Where(sm => sm.SectionId == menuItemToSection.SectionId).ToList();
                List<MenuSectionModifies> sectionModifies = new();
                if (sms.Any())
                {
                    foreach (MenuSectionModifies modify in sms)
                    {
                        if (modify == null) { continue; }
                        ModifyItems _myModify = MySqlORM.DB.Select<ModifyItems>().Where(sm => sm.Id == modify.ItemId).ToOne();
                        if (_myModify == null) { continue; }
                        _myModify.Language = (CommonCache.LanguageList.Where(c => c.RefId == _myModify.Id && c.FormSlug == (int)Enum.FormSlug.Types.Modify)).ToList();
                        ModifyItems myModify = HelperFunctions.MapperCopy<ModifyItems, ModifyItems>(_myModify);
                        MenuSectionModifies sModify = new();
                        sModify = HelperFunctions.MapperCopy<MenuSectionModifies, MenuSectionModifies>(modify);
                        if (modify.PriceActive == 0)
                        {
                            sModify.Price = myModify.Price;
                        }
                        ModifyItems MyModifyItems = new();
                        MyModifyItems = myModify;
                        List<ModifyItemToPrinters> itps = MySqlORM.DB.Select<ModifyItemToPrinters>().Where(p => p.ItemId == MyModifyItems.Id).ToList();
                        if (itps.Any())
                        {
                            List<SettingPrinterLists> printerList = new List<SettingPrinterLists>();
                            foreach (ModifyItemToPrinters printer in itps)
                            {
                                SettingPrinterLists _printer = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer.PrinterId).ToOne();
                                if (_printer != null) printerList.Add(_printer);
                            }
                            MyModifyItems.Printers = printerList;
                        }
                        sModify.Modify = MyModifyItems;
                        sectionModifies.Add(sModify);
                    }
                    Section.SectionModifyLists = sectionModifies;
                }
                mySections.Add(Section);
            }
            List<MenuSections> menuSections = mySections;
            return menuSections;
        }
        /// <summary>
        /// Attaches every cached MenuItemToHappyHour link for the item to Item.HappyHour and
        /// returns the same instance, not a copy. Callers run it before MapperCopy so the copy
        /// carries the list. For cached items, the list also stays on the cache entry.
        /// </summary>
        protected MenuItems GetHappHour(MenuItems Item)
        {
            SettingConfigOptions happyHour = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "happyHour".ToLower());

            // An item with no happy-hour links gets an empty list rather than null.
            Item.HappyHour = MenuListCache.MenuItemToHappyHour.Where(i => i.ItemId == Item.Id).ToList();

            return Item;
        }
    }
}
