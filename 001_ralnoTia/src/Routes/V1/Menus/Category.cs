/*
 * Registers five HTTP handlers for menu categories under the path from GetRoutePath. The two GET
 * handlers read only from MenuListCache and join active categories to their items through the
 * category-to-item link list. POST, PUT and DELETE write through MySqlORM.DB, then call InitMenus,
 * InitSetting and InitCommon before replying. Every handler replies through GZipResponse, and any
 * exception becomes a 400 whose body is the exception's Message.
 */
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
using static SimpleHTTP.Common.HttpMethods;
using static ralnoTia.Common.InitCacheList;
using Route = SimpleHttp.Route;

namespace ralnoTia.Routes.V1.Menus
{
    public class Category : BaseRoute
    {
        string route;
        public Category()
        {
            // Every Route.Add below builds its pattern from this one value, so the {id} variants
            // differ from the plain path only by HTTP method.
            route = GetRoutePath(this);

            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // Only categories with Status equal to 1 are returned; FindAll yields an empty
                    // list rather than null, so with no such category an empty list is serialized.
                    List<MenuCategories> myCategories = MenuListCache.MenuCategories.FindAll(s => s.Status == 1);
                    List<MenuCategories> categories = new List<MenuCategories>();
                    foreach (var _category in myCategories)
                    {
                        List<MenuItems> myMenuItems = new List<MenuItems>();
                        // Items are resolved through the link rows: category 3 with links to items
                        // 10 and 11, where only item 10 is in MenuListCache.MenuItems, ends with
                        // Items holding item 10 alone, because missing ids are dropped at the null
                        // check.
                        List<MenuCategoriesToItems> _categoryItems = MenuListCache.MenuCategoriesToItems.FindAll(c => c.CategoryId == _category.Id);
                        if (_categoryItems.Any())
                        {
                            foreach (var item in _categoryItems)
                            {
                                var _i = MenuListCache.MenuItems.Find(i => i.Id == item.ItemId);
                                if (_i != null)
                                {
                                    myMenuItems.Add(_i);
                                }
                            }
                            // Items is set on the category object held in MenuListCache itself,
                            // and only when link rows exist; a category with none keeps whatever
                            // Items it already carried.
                            _category.Items = (myMenuItems);
                        }
                        categories.Add(_category);
                    }


                    string json = SerializeData(categories);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },Method.GET.ToString());

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // The id is parsed inside the predicate, so a non-numeric or out-of-range id
                    // throws and ends as a 400. When no active category matches, Find returns null
                    // and reading myCategory.Id throws, which also gives a 400.
                    MenuCategories myCategory = MenuListCache.MenuCategories.Find(s => s.Id == ulong.Parse(data["id"]) && s.Status == 1);


                    List<MenuItems> myMenuItems = new List<MenuItems>();
                    List<MenuCategoriesToItems> _categoryItems = MenuListCache.MenuCategoriesToItems.FindAll(c => c.CategoryId == myCategory.Id);
                    if (_categoryItems.Any())
                    {
                        foreach (var item in _categoryItems)
                        {
                            var _i = MenuListCache.MenuItems.Find(i => i.Id == item.ItemId);
                            if (_i != null)
                            {
                                myMenuItems.Add(_i);
                            }
                        }
                    }
                    // Unlike the list handler, Items is always assigned here, so a category
                    // without link rows comes back with an empty Items list.
                    myCategory.Items = (myMenuItems);


                    string json = SerializeData(myCategory);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },Method.GET.ToString());


            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {

                    using (Stream request = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(request, myRequest.ContentEncoding))
                        {
                            // The whole body is read as text into CategoryListsModel, whose lists
                            // collection holds the categories to write.
                            string Json = streamReader.ReadToEnd();
                            CategoryListsModel items = Newtonsoft.Json.JsonConvert.DeserializeObject<CategoryListsModel>(Json);
                            List<MenuCategories> categories = new List<MenuCategories>();

                            // All category and language writes for the request go through one
                            // MySqlORM.DB.Transaction call, and the Init calls and the reply come
                            // only after it returns.
                            MySqlORM.DB.Transaction(() =>
                            {
                                foreach (MenuCategories m in items.lists)
                                {
                                    // InsertOrUpdate returns the stored category; its Id is what
                                    // the language rows are linked to below, and the returned
                                    // object, not the posted one, is what the reply lists.
                                    var menuCategory = MySqlORM.DB.GetGuidRepository<MenuCategories>().InsertOrUpdate(m);
                                    List<LanguageList> languages = new List<LanguageList>();
                                    if (menuCategory.Language != null)
                                    {
                                        foreach (var l in menuCategory.Language)
                                        {
                                            // A RefId of 0 marks a language row not yet linked, so
                                            // it takes the category's Id. For example, a category
                                            // stored with Id 7 turns its RefId 0 rows into RefId
                                            // 7, while rows that already hold another RefId keep
                                            // it.
                                            if (l.RefId == 0)
                                                l.RefId = menuCategory.Id;
                                            var mylanguage = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(l);
                                            languages.Add(mylanguage);
                                        }
                                        // The posted Language list is replaced by the rows
                                        // InsertOrUpdate returned; when Language is null it stays
                                        // null and no language rows are written.
                                        menuCategory.Language = languages;
                                    }
                                    categories.Add(menuCategory);
                                }
                            });

                            // These run after the transaction, so whatever they load sees the rows
                            // just written; an exception above skips them.
                            InitMenus();
                            InitSetting();
                            InitCommon();
                            string json = SerializeData(categories);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }

                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, Method.POST.ToString());

            // The PUT handler repeats the POST steps exactly: the {id} path value is not read, and
            // the categories written are those in the body's lists.
            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {

                    using (Stream request = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(request, myRequest.ContentEncoding))
                        {
                            string Json = streamReader.ReadToEnd();
                            CategoryListsModel items = Newtonsoft.Json.JsonConvert.DeserializeObject<CategoryListsModel>(Json);
                            List<MenuCategories> categories = new List<MenuCategories>();

                            MySqlORM.DB.Transaction(() =>
                            {
                                foreach (MenuCategories m in items.lists)
                                {
                                    var menuCategory = MySqlORM.DB.GetGuidRepository<MenuCategories>().InsertOrUpdate(m);
                                    List<LanguageList> languages = new List<LanguageList>();
                                    if (menuCategory.Language != null)
                                    {
                                        foreach (var l in menuCategory.Language)
                                        {
                                            if (l.RefId == 0)
                                                l.RefId = menuCategory.Id;
                                            var mylanguage = MySqlORM.DB.GetGuidRepository<LanguageList>().InsertOrUpdate(l);
                                            languages.Add(mylanguage);
                                        }
                                        menuCategory.Language = languages;
                                    }
                                    categories.Add(menuCategory);
                                }
                            });

                            InitMenus();
                            InitSetting();
                            InitCommon();
                            string json = SerializeData(categories);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }

                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },Method.PUT.ToString());

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {

                    using (Stream request = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(request, myRequest.ContentEncoding))
                        {
                           
                            // A MenuCategories with only Id set serves as the Where condition for
                            // the delete.
                            MenuCategories items = new MenuCategories();
                            // uint.Parse throws for a non-number or a value above 4294967295, so
                            // such ids give a 400 before anything is deleted.
                            items.Id =uint.Parse(data["id"]);
                            var deleted = MySqlORM.DB.Delete<MenuCategories>().Where(items).ExecuteAffrows();

                            // Language rows whose RefId is this id and whose FormSlug is 2 are
                            // removed whether or not the category delete matched a row.
                            MySqlORM.DB.Delete<LanguageList>().Where(l => l.RefId == items.Id).Where(l => l.FormSlug == 2).ExecuteAffrows();
                            InitMenus();
                            InitSetting();
                            InitCommon();
                            // The reply is the affected-row count of the category delete alone; it
                            // is 0 when the id matched nothing.
                            string json = SerializeData(deleted);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }

                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },Method.DELETE.ToString());
        }

    }
}
