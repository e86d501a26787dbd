/*
 * Serves the full menu tree on one GET route: each request first rebuilds the menu cache, then
 * walks every cached group. For each group it attaches the translations from CommonCache and the
 * categories from GetCategory, then serializes the whole list. Failures become a 400 with the
 * exception message.
 */
namespace ralnoTia.Routes.V1.Menus
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using ralnoTia.Common;
    using ralnoTia.Entity.Common;
    using ralnoTia.Entity.Menus;
    using ralnoTia.GlobalCache;
    using ralnoTia.Models;
    using SimpleHttp;
    using static global::SimpleHTTP.Common.HttpMethods;

    internal class MenuLists : BaseRoute
    {
        private string route;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuLists"/> class.
        /// </summary>
        public MenuLists()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    // Rebuilding on every request lets this route show database changes without
                    // waiting for a write handler to refresh the cache, at the cost of one reload
                    // per call.
                    InitCacheList.InitMenus();
                    var items = new List<MenuGroups>();

                    foreach (var group in MenuListCache.MenuGroups)
                    {
                        // Only language rows tagged with the Group form slug and this group's id
                        // are attached, and the assignment changes the cached group object itself.
                        group.Language = CommonCache.LanguageList.Where(c => c.RefId == group.Id && c.FormSlug == (int)ralnoTia.Enum.FormSlug.Types.Group).ToList();
                        var categories = GetCategory(group.Id);
                        group.CategoryLists = categories;
                        items.Add(group);
                    }

                    var jsonResponse = SerializeData(items);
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
        }

    }
}
