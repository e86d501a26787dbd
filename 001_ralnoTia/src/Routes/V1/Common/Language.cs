/*
 * Reads and writes Languages rows through five routes on one path. Two GET routes return the whole
 * list or a single id, both answered from CommonCache. POST and PATCH upsert a row from the JSON
 * body, and DELETE removes a row by id. Each write calls CommonCache.Rest only after its database
 * call returns, and each route answers 400 with the exception message on failure.
 */
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Common
{
    public class Language : BaseRoute
    {
        private string route;
        public Language()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // ToList places the cached entries into a new list before serializing.
                    var list = CommonCache.Languages.ToList();
                    var returnObj = SerializeData(list);
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    base.GZipResponse(returnObj, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    base.GZipResponse(e.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.Get.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse runs inside the predicate, once per cached language, so a
                    // non-numeric or negative id throws and yields 400. With an empty cache,
                    // though, nothing is parsed and null is serialized, which is also the result
                    // when no Id matches.
                    var detail = CommonCache.Languages.Find(ul => ul.Id == ulong.Parse(data["id"]));
                    var returnObj = SerializeData(detail);

                    myResponse
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    base.GZipResponse(returnObj, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse
                       .WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);

                    base.GZipResponse(e.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.Get.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            var languageModel = Newtonsoft.Json.JsonConvert.DeserializeObject<Languages>(stringJSON);
                            // InsertOrUpdate writes the body's row whether or not it already
                            // exists, and its return value is serialized as the reply.
                            var l = MySqlORM.DB.GetRepository<Languages>().InsertOrUpdate(languageModel);
                            var returnObj = SerializeData(l);
                            // If the write throws, the catch is reached before this call, so the
                            // cache is reset only after a successful write.
                            CommonCache.Rest();
                            myResponse
                               .WithContentType("application/json")
                               .WithCORS()
                               .WithCode(HttpStatusCode.OK);
                            base.GZipResponse(returnObj, myRequest, myResponse);
                        }


                    }
                }
                catch (Exception e)
                {
                    myResponse
                       .WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);

                    base.GZipResponse(e.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.Post.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            var languageModel = Newtonsoft.Json.JsonConvert.DeserializeObject<Languages>(stringJSON);
                            // Runs the same upsert as POST, but through GetGuidRepository.
                            var p = MySqlORM.DB.GetGuidRepository<Languages>().InsertOrUpdate(languageModel);
                            var returnObj = SerializeData(p);
                            CommonCache.Rest();
                            myResponse
                               .WithContentType("application/json")
                               .WithCORS()
                               .WithCode(HttpStatusCode.OK);
                            base.GZipResponse(returnObj, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse
                       .WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);

                    base.GZipResponse(e.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.Patch.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
              {
                  try
                  {
                      using (var body = myRequest.InputStream) // here we have data
                      {
                          using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                          {
                              Languages p = new Languages();
                              // Only Id is set on the object passed to Where. The id is parsed as
                              // a 32-bit unsigned value, so "4294967296" is accepted by the
                              // single-item GET but throws here.
                              p.Id = UInt32.Parse(data["id"]);
                              // ExecuteAffrows returns the number of deleted rows, which is 0 when
                              // no language has that id, and this count is the reply.
                              int k = MySqlORM.DB.Delete<Languages>().Where(p).ExecuteAffrows();
                              var returnObj = SerializeData(k);
                              CommonCache.Rest();

                              myResponse
                                 .WithContentType("application/json")
                                 .WithCORS()
                                 .WithCode(HttpStatusCode.OK);
                              base.GZipResponse(returnObj, myRequest, myResponse);

                          }
                      }
                  }
                  catch (Exception e)
                  {
                      myResponse
                         .WithContentType("application/json")
                         .WithCORS()
                         .WithCode(HttpStatusCode.BadRequest);

                      base.GZipResponse(e.Message, myRequest, myResponse);
                  }

              }, HttpMethods.Method.Delete.ToString());
        }
    }
}
