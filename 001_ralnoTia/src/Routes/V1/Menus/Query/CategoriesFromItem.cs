/*
 * Registers a PUT handler that takes a JSON array of item ids in the request body. For each id
 * found in the cached category-to-item links, it replies with the item id, its category's id and
 * name, and that category's language rows. All lookups read MenuListCache and CommonCache, never
 * the database, so results reflect whatever those caches last loaded. Any exception becomes a 400
 * reply whose body is the exception message.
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
using SimpleHTTP.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.GlobalCache;
using ralnoTia.Helper;
using ralnoTia.Models.Query;

namespace ralnoTia.Routes.V1.Menus.Query
{
    public class CategoriesFromItem : BaseRoute
    {
        private string route;
        public CategoriesFromItem()
        {
            route = GetRoutePath(this);


            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    //获取HTTP请求数据
                    using Stream bodyStream = myRequest.InputStream;
                    using var reader = new StreamReader(bodyStream, myRequest.ContentEncoding);
                    string strData = reader.ReadToEnd();

                    // A body of "null" deserializes to null and the foreach then throws, ending in
                    // the 400 branch; an empty array "[]" yields an empty list.
                    var menuIds = JsonConvert.DeserializeObject<List<int>>(strData);

                    List<ItemQueryModel> list = new List<ItemQueryModel>();
                    foreach(var item in menuIds)
                    {
                        // Only the first link for an item is used, so an item placed in several
                        // categories reports one of them. Ids with no link are skipped, so the
                        // output can be shorter than the input, and duplicate ids give duplicate
                        // entries.
                        var myItem = MenuListCache.MenuCategoriesToItems.Where(m => m.ItemId == item).FirstOrDefault();
                        if (myItem != null)
                        {
                            ItemQueryModel model = new ItemQueryModel();
                            // If the link names a category absent from MenuCategories, category is
                            // null and the next line throws, failing the whole request with 400.
                            var category= MenuListCache.MenuCategories.Where(m => m.Id == myItem.CategoryId).FirstOrDefault();

                            model.ItemId = myItem.ItemId;
                            model.CategoryId = category.Id;
                            model.CategoryName = category.Name;
                            // Filtering on FormSlug as well as RefId keeps language rows of other
                            // form kinds that share the same RefId out of the result.
                            model.CategoryLanguage= CommonCache.LanguageList.Where(c => c.RefId == myItem.CategoryId).Where(c=>c.FormSlug==(int)Enum.FormSlug.Types.Category).ToList();
                            list.Add(model);

                        }
                    }

                    //列表序列化
                    string mySerializeData = SerializeData(list);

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
        }
    }
}
