/*
 * Registers five handlers on one base route for menu section items. Two GET handlers list the
 * online items or fetch one by id, reading MenuListCache. PUT and PATCH save a batch of items and
 * their language rows inside a database transaction, and DELETE removes one item by id. After each
 * write the menu, setting and common caches are reloaded, so later reads, including the GET
 * handlers here, see the change. Writes reply with the saved entities or the deleted row count,
 * and any exception replies 400 with its message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using SimpleHTTP.Common;

namespace ralnoTia.Routes.V1.Menus
{
    public class SectionItem : BaseRoute
    {
        private string route;
        public SectionItem()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Items whose Status is not Online stay in the cache but are left out of this
                    // list.
                    List<MenuSectionItems> sectionItemList = MenuListCache.MenuSectionItems.Where(s => s.Status == (int)SectionItemStatus.Online).ToList();

                    //列表序列化
                    string mySerializeData = SerializeData(sectionItemList);

                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK);
                    //返回结果给客户端
                    GZipResponse(mySerializeData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    //返回结果给客户端
                    myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A missing or offline id is not an error: Find yields null, which is
                    // serialized and sent with 200. A non-numeric id makes ulong.Parse throw,
                    // giving 400.
                    MenuSectionItems sectionItems = MenuListCache.MenuSectionItems.Find(s => s.Id == ulong.Parse(data["id"]) && s.Status == (int)SectionItemStatus.Online);

                    //列表序列化
                    string mySerializeData = SerializeData(sectionItems);

                    //返回结果给客户端
                    myResponse.WithCORS()
                              .WithCode(HttpStatusCode.OK);
                    GZipResponse(mySerializeData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    //返回结果给客户端
                    myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            //新增或更新套餐组
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    //获取HTTP请求数据
                    using Stream bodyStream = myRequest.InputStream;
                    using var reader = new StreamReader(bodyStream, myRequest.ContentEncoding);
                    string strData = reader.ReadToEnd();

                    // The body must hold an Itemlists collection; a null body or a missing list
                    // makes the loop throw inside the transaction, giving 400.
                    var items = JsonConvert.DeserializeObject<SectionItemListsModel>(strData);
                    List<MenuSectionItems> sectionItems = new List<MenuSectionItems>();
                    //包装成事务
                    MySqlORM.DB.Transaction(() =>
                    {
                        foreach (var item in items.Itemlists)
                        {
                            // The entity returned from saving is used from here on, and its Id is
                            // what new language rows are linked to.
                            var sectionItem = MySqlORM.DB.GetGuidRepository<MenuSectionItems>().InsertOrUpdate(item);

                            List<LanguageList> languageList = new List<LanguageList>();

                            if (sectionItem.Language != null)
                            {
                                foreach (var language in sectionItem.Language)
                                {
                                    //新增则更新linkid
                                    if (language.RefId == 0)
                                    {
                                        // RefId 0 marks a language row sent before its section
                                        // item had an id. For example, a new item saved as Id 57
                                        // gives such rows RefId 57. Rows that already have a
                                        // nonzero RefId keep it.
                                        language.RefId = sectionItem.Id;
                                    }

                                    var languageItem = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(language);
                                    languageList.Add(languageItem);
                                }
                                // The response then carries the language rows as returned from
                                // saving, not as they were sent.
                                sectionItem.Language = languageList;
                            }

                            sectionItems.Add(sectionItem);
                        }
                    });

                    // The caches are reloaded only after the transaction returns, so they read the
                    // saved rows. If a reload throws, the data stay saved but the client still
                    // receives 400.
                    InitCacheList.InitMenus();
                    InitCacheList.InitSetting(); //合并类缓存需要更新
                    InitCacheList.InitCommon(); //语言包需要更新

                    //列表序列化
                    string mySerializeData = SerializeData(sectionItems);

                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK);
                    //返回结果给客户端
                    GZipResponse(mySerializeData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    //返回结果给客户端
                    myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.PUT.ToString());

            //新增或更新套餐组
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    //获取HTTP请求数据
                    using Stream bodyStream = myRequest.InputStream;
                    using var reader = new StreamReader(bodyStream, myRequest.ContentEncoding);
                    string strData = reader.ReadToEnd();

                    var items = JsonConvert.DeserializeObject<SectionItemListsModel>(strData);

                    List<MenuSectionItems> sectionItems = new List<MenuSectionItems>();
                    //包装成事务
                    MySqlORM.DB.Transaction(() =>
                    {
                        foreach (var item in items.Itemlists)
                        {
                            // Same save flow as PUT: each item is saved, then its language rows
                            // are linked to the returned Id and saved.
                            var sectionitem = MySqlORM.DB.GetGuidRepository<MenuSectionItems>().InsertOrUpdate(item);

                            List<LanguageList> languageList = new List<LanguageList>();

                            if (sectionitem.Language != null)
                            {
                                foreach (var language in sectionitem.Language)
                                {
                                    //新增则更新linkid
                                    if (language.RefId == 0)
                                    {
                                        // A new item's Id is given to language rows whose RefId is
                                        // still 0, for example 57 for an item just saved as 57.
                                        language.RefId = sectionitem.Id;
                                    }
                                    var languageItem = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(language);
                                    languageList.Add(languageItem);
                                }
                                sectionitem.Language = languageList;
                            }

                            sectionItems.Add(sectionitem);
                        }
                    });

                    // The reload runs after the transaction, so an error here returns 400 even
                    // though the batch is already saved.
                    InitCacheList.InitMenus();
                    InitCacheList.InitSetting(); //合并类缓存需要更新
                    InitCacheList.InitCommon(); //语言包需要更新

                    //列表序列化
                    string mySerializeData = SerializeData(sectionItems);

                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK);
                    //返回结果给客户端
                    GZipResponse(mySerializeData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    //返回结果给客户端
                    myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.PATCH.ToString());

            //删除套餐组
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    //获取HTTP请求数据
                    using Stream bodyStream = myRequest.InputStream;
                    using var reader = new StreamReader(bodyStream, myRequest.ContentEncoding);

                    MenuSectionItems sectionItems = new MenuSectionItems();
                    // UInt32.Parse throws on a non-numeric id or one above uint's range, which the
                    // catch turns into a 400.
                    sectionItems.Id = UInt32.Parse(data["id"]);

                    // Only the section item row is deleted; its language rows are not touched
                    // here. result is the number of rows removed, 0 when no row has that id, and 0
                    // is still sent with 200.
                    int result = MySqlORM.DB.Delete<MenuSectionItems>().Where(s => s.Id == sectionItems.Id).ExecuteAffrows();

                    // Reloading refreshes the cache that the GET handlers read, so the deleted
                    // item disappears from them after this call.
                    InitCacheList.InitMenus();
                    InitCacheList.InitSetting(); //合并类缓存需要更新
                    InitCacheList.InitCommon(); //语言包需要更新


                    //列表序列化
                    string mySerializeData = SerializeData(result);

                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK);
                    //返回结果给客户端
                    GZipResponse(mySerializeData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    //返回结果给客户端
                    myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.DELETE.ToString());
        }
    }
}
