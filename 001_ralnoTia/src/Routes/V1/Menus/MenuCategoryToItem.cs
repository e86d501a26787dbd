/*
 * Exposes category-to-item links over HTTP as two GET handlers, which are registered when the
 * class is constructed. The full list is queried straight from the database on every call, while
 * the per-category route filters the in-memory MenuListCache. Both reply gzipped with CORS headers
 * and turn any exception into a 400 carrying its message.
 */
namespace ralnoTia.Routes.V1.Menus
{
    using System;
    using System.Linq;
    using System.Net;
    using FreeSql;
    using global::SimpleHTTP.Common;
    using static global::SimpleHTTP.Common.HttpMethods;
    using Newtonsoft.Json;
    using ralnoTia.Common;
    using ralnoTia.Entity.Menus;
    using ralnoTia.GlobalCache;
    using ralnoTia.Models;
    using SimpleHttp;

    public class MenuCategoryToItem : BaseRoute
    {
        private string route;
        public MenuCategoryToItem()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Reads the table directly rather than the cache, so the result reflects rows
                    // written since the last cache rebuild.
                    var query = MySqlORM.DB.Select<MenuCategoriesToItems>();
                    var items = query.ToList();
                    // Serialize the data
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
                    GZipResponse(ee.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());

            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The {id} segment is a category id, not a link id. The handler returns every
                    // cached link whose CategoryId equals it, an empty list when none match, and a
                    // 400 when ulong.Parse rejects the text.
                    var items = GlobalCache.MenuListCache.MenuCategoriesToItems.Where(ul => ul.CategoryId == ulong.Parse(data["id"])).ToList();
                    // Serialize the data
                    var jsonResponse = SerializeData(items);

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

        }
    }
}
