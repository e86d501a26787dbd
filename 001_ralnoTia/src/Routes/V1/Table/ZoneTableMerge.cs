/*
 * Merges and unmerges tables by writing a shared MergeKey onto ZoneTables rows. A PUT on the base
 * path stamps the key from the body onto every listed table id. A DELETE on /{id} treats the
 * segment as that key and clears it from every table that carries it. After each update the
 * handler stores its input in WebSocketExtraData, calls NotifyClient with the PUBLIC relay type,
 * and returns the affected row count.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using SimpleHTTP.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Tables;
using SimpleHttp;
using ralnoTia.Models;
using WS_RELAY_MESSAGE = ralnoTia.Common.MqttMsgType;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using Newtonsoft.Json;

namespace ralnoTia.Routes.V1.Table
{
	public class ZoneTableMerge : BaseRoute
    {
        private string route;

        public ZoneTableMerge()
        {
            //获取当前路由路径
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStreamRead = myRequest.InputStream)
                    {
                        using (StreamReader myStreamReader = new StreamReader(myStreamRead, myRequest.ContentEncoding))
                        {
                            string str_readJson = myStreamReader.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<TableMergeModel>(str_readJson);
                            // One UPDATE covers all ids in TableIds, and ids with no row are not
                            // counted; for example TableIds [3, 7] with MergeKey "m1" on two
                            // existing rows sets both and returns 2.
                            var resultTable = MySqlORM.DB.Update<ZoneTables>().Where(t => items.TableIds.Contains(t.Id)).Set(t => t.MergeKey, items.MergeKey).ExecuteAffrows();

                            string returnData = SerializeData(resultTable);
                            // Assigned right before NotifyClient and only after the update
                            // succeeded, so a failed update throws first and sends no
                            // notification.
                            WebSocketExtraData = items;
                            NotifyClient(0, 0, 0, (int)WS_RELAY_MESSAGE.PUBLIC);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStreamRead = myRequest.InputStream)
                    {
                        using (StreamReader myStreamReader = new StreamReader(myStreamRead, myRequest.ContentEncoding))
                        {
                            // Here the path segment is a merge key string, not a numeric id, so it
                            // is used without parsing.
                            string mergeKey = data["id"];
                            // Every table sharing the key gets an empty MergeKey; an unknown key
                            // matches nothing and returns 0.
                            var resultTable = MySqlORM.DB.Update<ZoneTables>().Where(t => t.MergeKey == mergeKey).Set(t => t.MergeKey, string.Empty).ExecuteAffrows();

                            string returnData = SerializeData(resultTable);
                            WebSocketExtraData = mergeKey;
                            NotifyClient(0, 0, 0, (int)WS_RELAY_MESSAGE.PUBLIC);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
