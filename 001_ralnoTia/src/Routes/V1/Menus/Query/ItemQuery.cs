/*
 * Registers a GET handler that pages through MenuItems in the database and returns the page as
 * JSON. The path carries type, keyword, page and perpage. A type of "name" or "barcode" adds an
 * exact-match filter on Name or ItemCode, and any other type leaves the query unfiltered. A
 * non-numeric page value, or a database error, sends a 400 reply with the exception message.
 */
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

namespace ralnoTia.Routes.V1.Menus.Query
{
    public class ItemQuery : BaseRoute
    {
        private string route;
        public ItemQuery()
        {
            route = GetRoutePath(this);


            SimpleHttp.Route.Add(route + "/{type}/{keyword}/{page}/{perpage}", (myRequest, myResponse, data) =>
            {
                try
                {
                    //获取HTTP请求数据
                    using Stream bodyStream = myRequest.InputStream;
                    using var reader = new StreamReader(bodyStream, myRequest.ContentEncoding);
                    string strData = reader.ReadToEnd();

                    var itemSelect= MySqlORM.DB.Select<MenuItems>();

                    // Matching is exact equality, so a partial name or code finds nothing.
                    if (!string.IsNullOrEmpty(data["type"]) && data["type"] == "name") itemSelect.Where(m => m.Name == data["keyword"]);
                    if (!string.IsNullOrEmpty(data["type"]) && data["type"] == "barcode") itemSelect.Where(m => m.ItemCode == data["keyword"]);

                    // The count is taken before paging, so totalrows covers all matching rows
                    // rather than just one page.
                    itemSelect.Count(out long totalrows);

                    // int.Parse throws on non-numeric or out-of-range page and perpage segments,
                    // which the catch turns into a 400.
                    itemSelect.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));

                    List<MenuItems> itemList = itemSelect.ToList();

                    //列表序列化
                    string mySerializeData = SerializeData(itemList);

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
        }
    }
}
