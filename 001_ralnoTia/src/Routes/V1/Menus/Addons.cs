/*
 * Serves the menu addon records over HTTP: two GET routes read from the in-memory caches, while
 * POST, PUT and DELETE write through the MySQL ORM. Each addon carries its translations as
 * LanguageList rows, matched by RefId equal to the addon Id and FormSlug 7. Every write is
 * followed by reloading the menu, setting and common caches, so later GETs see the change. Each
 * handler answers with a gzipped body, and on any exception it sends 400 with the exception
 * message as the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System.Net;
using System.Net.Sockets;
using ralnoTia;
using System.IO;
using ralnoTia.Entity.Common;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json;
using ralnoTia.Entity.Menus;
using ralnoTia.GlobalCache;
using ralnoTia.Common;

namespace ralnoTia.Routes.V1.Menus
{
    /// <summary>
    /// The constructor does all the work: it registers one handler per method and path on the
    /// shared Route table, under the path that GetRoutePath derives for this class.
    /// </summary>
    public class Addons : BaseRoute
    {
        private string route;
        public Addons()
        {
            route = GetRoutePath(this);

            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    List<MenuAddons> lists = new List<MenuAddons>();
                    // ToList copies the list, but its items are the cached objects themselves, so
                    // the Language set below stays on them in MenuListCache.
                    List<MenuAddons> getAll = MenuListCache.MenuAddons.ToList();

                    // Unlike the single-item route, this one does not filter on Status, so
                    // inactive addons are listed too.
                    foreach (var item in getAll)
                    {
                        // Joins translations from the language cache rather than the database, so
                        // their freshness depends on the last InitCommon call.
                        item.Language = CommonCache.LanguageList.Where(c => c.RefId == item.Id).Where(c => c.FormSlug == 7).ToList();
                        lists.Add(item);
                    }

                    string jsonStr = SerializeData(lists);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The addon is returned only if its Status is 1. If no cached addon matches,
                    // Find yields null and the next line throws, which the catch turns into a 400.
                    // A non-numeric id makes ulong.Parse throw, with the same 400 result.
                    MenuAddons getOne = MenuListCache.MenuAddons.Find(s => s.Id == ulong.Parse(data["id"]) && s.Status == 1);
                    getOne.Language = CommonCache.LanguageList.Where(c => c.RefId == getOne.Id).Where(c => c.FormSlug == 7).ToList();

                    string jsonStr = SerializeData(getOne);

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string receivedText = reader.ReadToEnd();

                            MenuAddons inputVal = JsonConvert.DeserializeObject<MenuAddons>(receivedText);
                           
                            // InsertOrUpdate returns the saved entity; its Id is used below to
                            // link new translations.
                            MenuAddons myEntity = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<MenuAddons>().InsertOrUpdate(inputVal);

                            List<LanguageList> addLanguageLists = new List<LanguageList>();
                            if (inputVal.Language != null)
                            {
                                foreach (var item in inputVal.Language)
                                {
                                    // A translation with RefId 0 is treated as new and attached to
                                    // the saved addon. For example, after an insert gives Id 12,
                                    // each such row is saved with RefId 12, while rows with a
                                    // nonzero RefId keep the one they came with.
                                    if (item.RefId == 0)
                                    {
                                        item.RefId = myEntity.Id;
                                    }
                                    LanguageList lang = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(item);
                                    addLanguageLists.Add(lang);
                                }

                                // The Language list is replaced only when the request sent
                                // translations; otherwise the response carries whatever
                                // InsertOrUpdate returned.
                                myEntity.Language = addLanguageLists;
                            }

                            // The reloads run after all database writes, so the caches are rebuilt
                            // from the finished state; skipping them would leave the GET routes
                            // serving stale data.
                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            string jsonStr = SerializeData(myEntity);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            // The {id} path value is not read here; which row is updated comes from the Id in the
            // JSON body, through the same insert-or-update path as POST.
            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string receivedText = reader.ReadToEnd();

                            MenuAddons inputVal = JsonConvert.DeserializeObject<MenuAddons>(receivedText);

                            MenuAddons myEntity = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<MenuAddons>().InsertOrUpdate(inputVal);

                            List<LanguageList> addLanguageLists = new List<LanguageList>();
                            if (inputVal.Language != null)
                            {
                                foreach (var item in inputVal.Language)
                                {
                                    if (item.RefId == 0)
                                    {
                                        item.RefId = myEntity.Id;
                                    }
                                    LanguageList lang = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(item);
                                    addLanguageLists.Add(lang);
                                }

                                myEntity.Language = addLanguageLists;
                            }

                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            string jsonStr = SerializeData(myEntity);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            MenuAddons menuMod = new MenuAddons();
                            // Only the Id is set, and the ORM deletes the addon row matching it;
                            // the request body is opened but never read.
                            menuMod.Id = uint.Parse(data["id"]);
                            int execute = ralnoTia.Common.MySqlORM.DB.Delete<MenuAddons>().Where(menuMod).ExecuteAffrows();

                            // Removes the addon's translations with the same RefId and FormSlug
                            // pair that the GET routes use to find them.
                            ralnoTia.Common.MySqlORM.DB.Delete<LanguageList>().Where(l => l.RefId == menuMod.Id).Where(l => l.FormSlug == 7).ExecuteAffrows();

                            // The response is the affected-row count of the addon delete alone: 1
                            // when it existed, 0 when it did not.
                            string jsonStr = SerializeData(execute);

                            InitCacheList.InitMenus();
                            InitCacheList.InitSetting();
                            InitCacheList.InitCommon();

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
