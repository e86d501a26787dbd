/*
 * Exposes a single GET route that returns the menu categories with Status 1, taken from
 * MenuListCache without a database query, gzipped as JSON, or a 400 carrying the exception
 * message.
 */
using System;
using System.Collections.Generic;
using SimpleHttp;
using SimpleHTTP.Common;
using System.Net;
using System.Net.Sockets;
using ralnoTia;
using ralnoTia.Entity.Common;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json;
using ralnoTia.Entity.Menus;
using ralnoTia.GlobalCache;
using ralnoTia.Common;

namespace ralnoTia.Routes.V1.Menus
{
    public class Categories : BaseRoute
    {
        private string route;
        public Categories()
        {
            route = GetRoutePath(this);

            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // FindAll returns an empty list when nothing matches, so the client then gets
                    // an empty JSON array rather than an error.
                    List<MenuCategories> lists = MenuListCache.MenuCategories.FindAll(s => s.Status == 1);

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
        }
    }
}
