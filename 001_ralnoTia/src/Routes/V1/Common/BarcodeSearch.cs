/*
 * Answers POST requests on the route path plus an id segment by looking up menu items whose
 * ItemCode equals that segment. Any matches pass through GetDBItems, and the serialized result is
 * sent with status 200. A failure in the query or in serialization becomes a 400 response carrying
 * the exception message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using static ralnoTia.GlobalCache.SystemCache;
using static ralnoTia.GlobalCache.WSCache;
using ralnoTia.Interface;
using ralnoTia.Models;
using static SimpleHttp.Route;
using static System.Net.WebRequestMethods;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Common {
    public class BarcodeSearch : BaseRoute
    {
        private string route;
        public BarcodeSearch()
        {
            route = GetRoutePath(this);
            Add(route + "/{id}", new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    // Stays null when no item matches, so an unknown code still returns 200 with
                    // whatever SerializeData produces for null, not a 404.
                    List<MenuItems> res = null;

                    // The comparison is exact against the raw path segment, and the whole list of
                    // matches, not just the first, goes to GetDBItems.
                    List<MenuItems> menuItems = DB.Select<MenuItems>().Where(it => it.ItemCode == data["id"]).ToList();
                    
                    if (menuItems.Any())
                    {
                        res = GetDBItems(menuItems);
                    }

                    var responseData = SerializeData(res);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(responseData, myRequest, myResponse);
                }
                catch(Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }), ((SimpleHTTP.Common.HttpMethods.Method)SimpleHTTP.Common.HttpMethods.Method.POST).ToString());
        }
    }
}
