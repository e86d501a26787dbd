/*
 * Registers two handlers that read menu items from MySqlORM.DB rather than from MenuListCache. The
 * by-category GET collects item ids from the category-to-item rows, loads each item in turn,
 * attaches its language rows from CommonCache and passes the list through GetDBItems before
 * replying. The PUT handler only loads and returns one item by id and writes nothing.
 */
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using static SimpleHTTP.Common.HttpMethods;
using Route = SimpleHttp.Route;

namespace ralnoTia.Routes.V1.Menus
{
    public class DBItem : BaseRoute
    {
        string route;

        public DBItem()
        {
            route = GetRoutePath(this);
            Route.Add($"{route}/bycagegory/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ToList runs the link query first, then ItemId is projected in memory; a
                    // category with no links gives an empty array and so an empty item list.
                    uint[] ids = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(i => i.CategoryId == ulong.Parse(data["id"])).ToList().Select(i => i.ItemId).ToArray();
                    List<MenuItems> dbItems = new List<MenuItems>();
                    foreach (uint item in ids)
                    {
                       
                        // Each linked id costs one query, and ids whose item row no longer exists
                        // come back null and are skipped.
                        MenuItems myItem = MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == item).ToOne();
                        if (myItem != null)
                        {
                            // Language rows are taken from the cache where RefId equals the item's
                            // Id and FormSlug is 3.
                            myItem.Language = GlobalCache.CommonCache.LanguageList.Where(c => c.RefId == myItem.Id).Where(c => c.FormSlug == 3).ToList();
                            dbItems.Add(myItem);
                        }
                    }

                    List<MenuItems> myItems = GetDBItems(dbItems);
                    
                    string json = SerializeData(myItems);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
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

            }, Method.PUT.ToString());

        }
    }
}
