/*
 * Provides a GET endpoint that returns, as a JSON number, how many entries WSCache.WS.allSockets
 * holds at the moment of the request. Any exception while reading the cache gives a 400 response
 * with the exception message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Common
{
    public class StationConnectedList : BaseRoute
    {
        private string route;

        public StationConnectedList()
        {
            route = GetRoutePath(this);

            // all
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The value is a snapshot; entries added or removed afterward are not
                    // reflected in the response.
                    int find = WSCache.WS.allSockets.Count();

                    var jsonResultString = SerializeData(find);

                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonResultString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
        }
    }
}
