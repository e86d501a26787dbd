/*
 * Registers one GET handler at the route path plus {id} that loads a single MenuItems row straight
 * from MySqlORM.DB rather than from a cache and replies with it serialized; a bad id or any other
 * exception gives a 400 carrying the exception's Message.
 */
using SimpleHttp;
using System;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Menus
{
    public class CheckItem : BaseRoute
    {
        string route;

        public CheckItem()
        {
            route = GetRoutePath(this);

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    MenuItems myItem = MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == ulong.Parse(data["id"])).ToOne();
                    string json = SerializeData(myItem);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },Method.GET.ToString());
        }
    }
}
