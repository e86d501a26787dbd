/*
 * Registers two handlers on one route path that set the archive flag on orders and their payments
 * by creation time. Both read the whole request body as a date-time string and use it as a cutoff.
 * Each handler runs one update on OrderLists and then one on OrderPayments with that same cutoff.
 * POST marks rows created at or before the cutoff as archived (1), and DELETE marks rows created
 * at or after it as not archived (0). Either handler replies 200 with the serialized value 1, or
 * 400 with the exception message if reading, parsing or updating fails.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using static FreeSql.Internal.GlobalFilter;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderArchive : BaseRoute
    {
        string route;
        public OrderArchive()
        {
            // Both handlers share this path and are told apart only by HTTP method.
            route = GetRoutePath(this);
 
                Route.Add(route, (request, response, data) =>
                {
                    try
                    {
                        using (Stream body = request.InputStream)
                        {
                            using (var reader = new StreamReader(body, request.ContentEncoding))
                            {
                                // The whole body goes to DateTime.Parse, so it must be bare
                                // date-time text; quoted or other JSON makes the parse throw, and
                                // the catch answers 400 before any row changes.
                                string stringJSON = reader.ReadToEnd();
                                // 使用FreeSql更新 OrderLists 并关联更新 OrderPayments
                                DB.Update<OrderLists>()
                                  .Set(o => o.IsArchive == 1)
                                  .Where(o => o.CreatedAt <= DateTime.Parse(stringJSON))
                                  .ExecuteAffrows();

                                // 执行 OrderPayments 更新
                                DB.Update<OrderPayments>()
                                  .Set(o => o.IsArchive == 1)
                                  .Where(o => o.CreatedAt <= DateTime.Parse(stringJSON))
                                  .ExecuteAffrows();

                                // The reply is the constant 1; the affected-row counts from
                                // ExecuteAffrows are dropped, so a cutoff that matches nothing
                                // still answers 1.
                                var data1 = SerializeData(1);
                                response.WithContentType("application/json");
                                response.WithCORS();
                                response.WithCode(HttpStatusCode.OK);
                                GZipResponse(data1, request, response);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception ends here, and its message text is sent as the 400 body.
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }
                }, HttpMethods.Method.POST.ToString());
            
                // This undoes archiving from the other side: rows created at or after the cutoff
                // get IsArchive 0. With the same cutoff as a POST, rows created exactly at that
                // instant are matched by both handlers.
                Route.Add(route, (request, response, data) =>
                {
                    try
                    {
                        using (Stream body = request.InputStream)
                        {
                            using (var reader = new StreamReader(body, request.ContentEncoding))
                            {
                                string stringJSON = reader.ReadToEnd();
                                // The same cutoff is applied to orders first and then to payments,
                                // mirroring the POST handler.
                                DB.Update<OrderLists>()
                                .Set(o => o.IsArchive == 0)
                                   .Where(o => o.CreatedAt >= DateTime.Parse(stringJSON))
                                   .ExecuteAffrows();

                                // 执行 OrderPayments 更新
                                DB.Update<OrderPayments>()
                                  .Set(o => o.IsArchive == 0)
                                  .Where(o => o.CreatedAt >= DateTime.Parse(stringJSON))
                                  .ExecuteAffrows();

                                var data1 = SerializeData(1);
                                response.WithContentType("application/json");
                                response.WithCORS();
                                response.WithCode(HttpStatusCode.OK);
                                GZipResponse(data1, request, response);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }

                }, HttpMethods.Method.DELETE.ToString());
            
        }
    }
}
