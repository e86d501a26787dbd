/*
 * Serves zones and tables together with their orders, and saves or deletes zones. The two GET
 * handlers load related rows through IncludeMany: one returns every zone with its tables and each
 * table's orders, the other returns one table with its orders. Both keep only orders whose Status
 * is 0 or 3. The POST, PUT and DELETE handlers act on Zones rows only, writing through
 * InsertOrUpdate on the repository from GetGuidRepository or deleting by id. Every response goes
 * out through GZipResponse, and any exception becomes a 400 with the exception message as body.
 */
using FreeSql.Internal;
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Tables;

namespace ralnoTia.Routes.V1.Table
{
    public class ZoneTableOrderList : BaseRoute
    {
        /// <summary>
        /// Base path set once in the constructor and shared by every handler.
        /// </summary>
        private string route;
        public ZoneTableOrderList()
        {
            //获取当前路由路径
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    // Nested IncludeMany loads zones, then their ZoneTableLists, then each table's
                    // OrderList. The Status filter applies only to the included orders, not to
                    // zones or tables, so a table with no such orders is still returned.
                    var items = MySqlORM.DB.Select<Zones>().IncludeMany(m => m.ZoneTableLists, next => next.IncludeMany(t => t.OrderList, then => then.Where(list => list.Status == 0 || list.Status == 3))).ToList();

                    string returnData = SerializeData(items);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(returnData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add(route + "/{tableId}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // tableId is parsed as uint, so a bad value throws and ends in 400; the result
                    // is a list, so a missing id gives an empty array rather than null.
                    var items = MySqlORM.DB.Select<ZoneTables>().Where(t => t.Id == uint.Parse(data["tableId"])).IncludeMany(t => t.OrderList, then => then.Where(list => list.Status == 0 || list.Status == 3)).ToList();

                    string returnData = SerializeData(items);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(returnData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            #region 查询类比功能【Zones primard group】目前只用于save 区域功能改为条件查询放到查询类【ZoneTableList】中
            // Shares its path with the list GET and is distinguished by method; the body is a
            // single Zones object, not an array, and InsertOrUpdate chooses insert or update by
            // its key.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStreamRead = myRequest.InputStream)
                    {
                        using (StreamReader myStreamReader = new StreamReader(myStreamRead, myRequest.ContentEncoding))
                        {
                            string str_readJson = myStreamReader.ReadToEnd();
                            Zones data_input = JsonConvert.DeserializeObject<Zones>(str_readJson);
                            // The entity returned by InsertOrUpdate is what gets serialized back.
                            var items = MySqlORM.DB.GetGuidRepository<Zones>().InsertOrUpdate(data_input);
                            

                            string returnData = SerializeData(items);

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
            }, HttpMethods.Method.POST.ToString());

            // Works the same as the POST above: the {id} segment is never read, and the body's own
            // key picks the row.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStreamRead = myRequest.InputStream)
                    {
                        using (StreamReader myStreamReader = new StreamReader(myStreamRead, myRequest.ContentEncoding))
                        {
                            string str_readJson = myStreamReader.ReadToEnd();
                            Zones data_input = JsonConvert.DeserializeObject<Zones>(str_readJson);
                            var items = MySqlORM.DB.GetGuidRepository<Zones>().InsertOrUpdate(data_input);

                            string returnData = SerializeData(items);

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
                    // The body stream is opened but unused; the path id alone decides the delete.
                    using (Stream myStreamRead = myRequest.InputStream)
                    {
                        using (StreamReader myStreamReader = new StreamReader(myStreamRead, myRequest.ContentEncoding))
                        {
                            // Only Id is filled, so the entity acts as a key filter for the
                            // delete.
                            Zones data_input = new Zones
                            {
                                Id = uint.Parse(data["id"])
                            };
                            // Only the Zones row is deleted here; this handler does not touch its
                            // tables or orders. It returns the affected count, which is 0 when no
                            // zone has that id.
                            var items = MySqlORM.DB.Delete<Zones>().Where(data_input).ExecuteAffrows();

                            string returnData = SerializeData(items);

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
            #endregion
        }
    }
}
