/*
 * Handles a PUT that frees a table. The body is a JSON array of order ids and the path carries the
 * table id. Those orders lose their table and zone, the table's status is set to 0, NotifyClient
 * is called, and the reply is the serialized "1". Any exception yields 400 with its message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.ThirdPartyPayments;
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using FreeScheduler;
using ralnoTia.Entity.User;
using ralnoTia.Entity.Tables;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Table
{
    public class ClearTable : BaseRoute
    {
        private string route;

        public ClearTable()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader input = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            string bodyStr = input.ReadToEnd();
                            // Body example: [12, 15]. A body that is not a number array, or a
                            // non-numeric path id, throws before any update runs.
                            List<uint> orderIds = JsonConvert.DeserializeObject<List<uint>>(bodyStr); ;
                            uint tableId = uint.Parse(data["id"]); ;
                            // The listed orders are detached first. The table update below runs as
                            // a separate statement, so if it throws, these orders stay detached
                            // while the client still gets 400.
                            MySqlORM.DB.Update<OrderLists>(orderIds).Set(o => o.TableId == null).Set(o => o.Zone == null).ExecuteAffrows();
                            MySqlORM.DB.Update<ZoneTables>().Set(t => t.Status == 0).Where(o => o.Id == tableId).ExecuteAffrows();
                            string state = SerializeData("1");
                            // Called only after both updates succeeded, with 0 matching the status
                            // just written to the table.
                            NotifyClient(0, tableId);
                            myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                            GZipResponse(state, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.PUT.ToString());
        }
    }
}
