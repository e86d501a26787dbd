/*
 * Serves the links between menu categories and special hours over HTTP by registering three routes
 * when an instance is constructed. A GET on the base path returns every link from the in-memory
 * menu cache, and a GET with an id reads the links for one special hour from the database. A POST
 * on the base path replaces the whole set of links for one special hour inside a transaction. Any
 * exception yields a 400 response whose body is the exception message.
 */
namespace ralnoTia.Routes.V1.Menus
{
    using System;
    using System.Linq;
    using System.Net;
    using Newtonsoft.Json;
    using ralnoTia.Common;
    using ralnoTia.Entity.Menus;
    using ralnoTia.GlobalCache;
    using ralnoTia.Models;
    using SimpleHttp;
    using SimpleHTTP.Common;
    using static global::SimpleHTTP.Common.HttpMethods;

    /// <summary>
    /// Routes exist only after this class is instantiated, because all registration happens in the
    /// constructor.
    /// </summary>
    public class MenuCategoryToSpecialHours : BaseRoute
    {
        /// <summary>
        /// Path from GetRoutePath, shared by the list, by-id and POST routes.
        /// </summary>
        private string route;
        public MenuCategoryToSpecialHours()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The list comes from MenuListCache, not the database, and is copied with
                    // ToList before serialization.
                    var items = MenuListCache.MenuCategoryToSpecialHour.ToList();
                    // Serialize the data
                    var jsonResponse = SerializeData(items);

                    // Set up the response headers and content
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);

                    // Send the response
                    GZipResponse(jsonResponse, myRequest, myResponse);
                }
                catch (Exception ee)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // Every failure maps to 400, and the gzipped body is the plain exception text
                    // rather than JSON.
                    GZipResponse(ee.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());

            // The {id} segment arrives in data["id"] as a string.
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A non-numeric or negative id such as "abc" or "-1" makes ulong.Parse throw,
                    // which the catch turns into a 400.
                    var items = MySqlORM.DB.Select<MenuCategoryToSpecialHour>().Where(ul => ul.SpecialHourId == ulong.Parse(data["id"])).ToList();
                    var jsonResponse = SerializeData(items);

                    // Set up the response headers and content
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);

                    // Send the response
                    GZipResponse(jsonResponse, myRequest, myResponse);
                }
                catch (Exception ee)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ee.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());

            // Same path as the list route; only the HTTP method tells them apart.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            // The body must carry SpecialHourId and an optional SpecialHours list.
                            var items = JsonConvert.DeserializeObject<MenuCategoryToSpecialHourModel>(json);

                            // The delete and the inserts share one transaction, so a failed insert
                            // does not leave the special hour stripped of its old links.
                            MySqlORM.DB.Transaction(() =>
                            {
                                // Deleting first makes the POST a full replacement: stored links A
                                // and B plus posted B and C leave exactly B and C.
                                MySqlORM.DB.Delete<MenuCategoryToSpecialHour>().Where(i => i.SpecialHourId == items.SpecialHourId).ExecuteAffrows();
                                // A null or empty list removes all links for the special hour.
                                if (items.SpecialHours != null && items.SpecialHours.Any())
                                {
                                    foreach (var item in items.SpecialHours)
                                    {
                                        MySqlORM.DB.GetRepository<MenuCategoryToSpecialHour>().InsertOrUpdate(item);
                                    }
                                }
                            });

                            // On success the body is the serialized value true.
                            var jsonResponse = SerializeData(true);
                            // Set up the response headers and content
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);

                            // Send the response
                            GZipResponse(jsonResponse, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ee)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ee.Message, myRequest, myResponse);
                }

            }, Method.POST.ToString());
        }

    }
}
