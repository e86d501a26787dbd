/*
 * Serves parts of the in-memory caches as gzipped JSON through three GET routes, each registered
 * at its own GetRoutePath path when its class is constructed. Two of them return a cached list as
 * it stands. The language route first joins each language with its translation entries and their
 * keys, then serializes the result. On any exception, a route answers 400 with the exception
 * message instead of data.
 */
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Net;
using ralnoTia.Entity.Common;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Cache
{
    /// <summary>
    /// Returns MenuListCache.MenuCategories as it currently stands, so the reply changes only when
    /// that cache is rebuilt.
    /// </summary>
    public class CacheCategoryList : BaseRoute
    {
        private string route;
        public CacheCategoryList()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var returnObj = SerializeData(MenuListCache.MenuCategories);
                    myResponse
                                       .WithContentType("application/json")
                                       .WithCORS()
                                       .WithCode(HttpStatusCode.OK);
                    base.GZipResponse(returnObj, myRequest, myResponse);

                }
                catch (Exception e)
                {
                    myResponse
                                        .WithContentType("application/json")
                                        .WithCORS()
                                        .WithCode(HttpStatusCode.BadRequest);

                    base.GZipResponse(e.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.Get.ToString());
        }
    }

    /// <summary>
    /// Builds one SystemLanguageModel per cached language, pairing the language with its
    /// translation entries.
    /// </summary>
    public class CacheLanguages : BaseRoute
    {
        private string route;
        public CacheLanguages()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var lists = CommonCache.Languages;
                    var returnModel = new Models.SystemLanguages.LanguageModel();
                    var returnSystemLanguage = new List<Models.SystemLanguages.SystemLanguageModel>();
                    foreach (var lan in lists)
                    {
                        var systemLanguageModel = new Models.SystemLanguages.SystemLanguageModel();
                        systemLanguageModel.Languages = lan;
                        // Entries are matched by their Language field against the language Id. A
                        // language with no entries still appears, with an empty list.
                        var slans = CommonCache.LanguageSystemList.FindAll(l => l.Language == lan.Id);
                        var slansD = new List<LanguageSystemLists>();
                        foreach (var slan in slans)
                        {
                            // Each entry's KeyId is looked up in LanguageSystemKeys by a linear
                            // search, so the work grows with the number of entries times the
                            // number of keys.
                            var key = CommonCache.LanguageSystemKeys.Find(l => l.Id == slan.KeyId);
                            // An entry whose key cannot be found is dropped from the reply rather
                            // than sent without a title or group.
                            if (key != null)
                            {
                                // KeyTitle and Group are copied from the key so the client
                                // receives them alongside each entry.
                                slan.KeyTitle = key.Title;
                                slan.Group = key.Group;
                                slansD.Add(slan);
                            }
                        }
                        systemLanguageModel.LanguageSystemLists = slansD;
                        returnSystemLanguage.Add(systemLanguageModel);
                    }

                    returnModel.SystemLanguageModel = returnSystemLanguage;
                    var returnObj = SerializeData(returnModel);
                    myResponse
                                        .WithContentType("application/json")
                                        .WithCORS()
                                        .WithCode(HttpStatusCode.OK);
                    base.GZipResponse(returnObj, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse
                                     .WithContentType("application/json")
                                     .WithCORS()
                                     .WithCode(HttpStatusCode.BadRequest);

                    base.GZipResponse(e.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.Get.ToString());
        }
    }
    /// <summary>
    /// Follows the same pattern as CacheCategoryList, for MenuListCache.ModifyItems.
    /// </summary>
    public class CacheModifyList : BaseRoute
    {
        private string route;
        public CacheModifyList()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var returnObj = SerializeData(MenuListCache.ModifyItems);
                    myResponse
                                       .WithContentType("application/json")
                                       .WithCORS()
                                       .WithCode(HttpStatusCode.OK);
                    base.GZipResponse(returnObj, myRequest, myResponse);

                }
                catch (Exception e)
                {
                    myResponse
                                        .WithContentType("application/json")
                                        .WithCORS()
                                        .WithCode(HttpStatusCode.BadRequest);

                    base.GZipResponse(e.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.Get.ToString());
        }
    }
}
