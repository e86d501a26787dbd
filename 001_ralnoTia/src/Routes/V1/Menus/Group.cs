/*
 * Serves menu groups over HTTP: constructing the class registers four handlers under one route
 * path (GET list, GET by id, POST upsert and DELETE by id). Reads come from the in-memory
 * MenuListCache, with each group's categories attached before serialization. Writes go to the
 * database through MySqlORM and then rebuild the menu, setting and common caches so later reads
 * see the change. Every handler replies with CORS headers and a gzip response, and any exception
 * becomes a 400 whose body is the exception message.
 */
namespace ralnoTia.Routes.V1.Menus
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using FreeSql;
    using Newtonsoft.Json;
    using ralnoTia.Common;
    using ralnoTia.Entity.Menus;
    using ralnoTia.Entity.Common;
    using ralnoTia.GlobalCache;
    using ralnoTia.Models;
    using SimpleHttp;
    using static global::SimpleHTTP.Common.HttpMethods;

    public class Group : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath, shared by all four registrations; the id routes append a
        /// {id} segment to it.
        /// </summary>
        private string route;

        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        public Group()
        {
            route = GetRoutePath(this);
            // The same path is registered again for POST below; the method string passed as the
            // last argument keeps the two handlers apart.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var items = new List<MenuGroups>();

                    // CategoryLists is assigned on the cached objects themselves, so the cache
                    // entries keep the attached categories after the request ends.
                    foreach (var group in MenuListCache.MenuGroups)
                    {
                        var categories = GetCategoryOnly(group.Id);
                        group.CategoryLists = categories;
                        items.Add(group);
                    }

                    var jsonResponse = SerializeData(items);

                    // Set up the response headers and content
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);

                    // Send the response
                    GZipResponse(jsonResponse, myRequest, myResponse);
                }
                catch (Exception ee)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // Here the body is the exception's message text rather than serialized data.
                    GZipResponse(ee.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());

            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // uint.Parse throws on a non-numeric or out-of-range id such as "abc" or "-1",
                    // and the catch below turns that into a 400 carrying the parse message.
                    var group = MenuListCache.MenuGroups.Find(g => g.Id == uint.Parse(data["id"]));
                    if (group == null)
                    {
                        // An id that matches no cached group becomes a 400 with "No Data" rather
                        // than a separate not-found status.
                        throw new InvalidOperationException("No Data");
                    }

                    var categories = GetCategoryOnly(group.Id);
                    group.CategoryLists = categories;
                    var jsonResponse = SerializeData(group);

                    // Set up the response headers and content
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);

                    // Send the response
                    GZipResponse(jsonResponse, myRequest, myResponse);
                }
                catch (Exception ee)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ee.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());

            // POST on the base path takes one MenuGroups JSON object, which is inserted when new
            // or updated when its key already exists.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<ralnoTia.Entity.Menus.MenuGroups>(json);
                            // Declared outside the transaction lambda so the saved entity,
                            // carrying its database id, is still reachable when the response is
                            // built.
                            MenuGroups myEntity = null;
                            // Begin transaction
                            MySqlORM.DB.Transaction(() =>
                            {
                                // This runs inside a FreeSql transaction, so an exception anywhere
                                // in the lambda rolls back both the group and its language rows
                                // and then reaches the outer catch.
                                myEntity = MySqlORM.DB.GetGuidRepository<MenuGroups>().InsertOrUpdate(items);
                                var languages = new List<LanguageList>();
                                if (items.Language != null)
                                {
                                    foreach (var l in items.Language)
                                    {
                                        // A RefId of 0 marks a translation not yet linked to a
                                        // group, and it takes the id just returned by
                                        // InsertOrUpdate; for example, a new group saved as 42
                                        // gives its languages RefId 42.
                                        if (l.RefId == 0)
                                        {
                                            l.RefId = myEntity.Id;
                                        }
                                        var lang = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(l);
                                        languages.Add(lang);
                                    }

                                    // Language is replaced only when the request sent a list;
                                    // otherwise the saved entity's Language stays as
                                    // InsertOrUpdate returned it.
                                    myEntity.Language = languages;
                                }

                            });
                            // The caches are rebuilt only after the transaction has committed, so
                            // the GET handlers serve the new data; without these calls they would
                            // keep serving the old cache.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            var jsonResponse = SerializeData(myEntity);

                            // Set up the response headers and content
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);

                            // Send the response
                            GZipResponse(jsonResponse, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ee)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ee.Message, myRequest, myResponse);
                }

            }, Method.POST.ToString());

            // DELETE by id removes the group row and its group-type language rows.
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var group = new MenuGroups();
                            // Only the key is set, because FreeSql's Where(entity) matches on the
                            // primary key; the other fields of this blank object do not filter.
                            group.Id = uint.Parse(data["id"]);

                            // delCount is the number of group rows removed: 1 for an existing id,
                            // or 0 for an unknown one, which still returns 200.
                            var delCount = MySqlORM.DB.Delete<MenuGroups>().Where(group).ExecuteAffrows();
                            // Matching the Group form slug as well as RefId leaves translations of
                            // other form types with the same RefId untouched; this count is not
                            // returned.
                            MySqlORM.DB.Delete<LanguageList>().Where(l => l.RefId == group.Id).Where(l => l.FormSlug == (int)ralnoTia.Enum.FormSlug.Types.Group).ExecuteAffrows();

                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            var jsonResponse = SerializeData(delCount);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);

                            // Send the response
                            GZipResponse(jsonResponse, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ee)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ee.Message, myRequest, myResponse);
                }

            }, Method.DELETE.ToString());

        }

    }
}
