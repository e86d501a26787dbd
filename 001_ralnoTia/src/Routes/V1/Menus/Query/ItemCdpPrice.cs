/*
 * Registers a GET route that takes a percentage from the URL, sets ExtraPrice to Price times that
 * fraction on each menu item and each variant with a positive Id, reloads the menu cache, and
 * returns gzipped JSON. Any exception ends with status 400 and its message.
 */
using SimpleHttp;
using System;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using SimpleHTTP.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.GlobalCache;
using ralnoTia.Helper;

namespace ralnoTia.Routes.V1.Menus.Query
{
    public class ItemCdpPrice : BaseRoute
    {
        private string route;
        public ItemCdpPrice()
        {
            route = GetRoutePath(this);

            // The route is added when an instance is constructed, under the base-derived path plus
            // a rate segment.
            SimpleHttp.Route.Add(route + "/{rate}", (myRequest, myResponse, data) =>
            {
                try
                {
                    //获取HTTP请求数据
                    using Stream bodyStream = myRequest.InputStream;
                    using var reader = new StreamReader(bodyStream, myRequest.ContentEncoding);

                    // The URL value is a percentage, so "80" gives 0.8 and a Price of 20.00
                    // becomes 16.00; a non-numeric value throws and lands in the catch.
                    decimal rate = Decimal.Parse(data["rate"]) / 100;

                    //按堂食价比例批量设置外卖价
                    MySqlORM.DB.Update<MenuItems>()
                                .Set(p=>p.ExtraPrice == p.Price * rate)
                                .Where(i => i.Id > 0).ExecuteAffrows();

                    // Variants get the same ratio as their items.
                    MySqlORM.DB.Update<MenuItemVariants>()
                                .Set(p => p.ExtraPrice == p.Price * rate)
                                .Where(i => i.Id > 0).ExecuteAffrows();
                    // Reloaded only after both updates, so the cache holds the new prices.
                    InitCacheList.InitMenus();

                    //列表序列化
                    string mySerializeData = SerializeData(1);

                    // Headers and status are set before GZipResponse writes the body.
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

                    // The body here is the exception message.
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
        }
    }
}
