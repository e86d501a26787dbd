/*
 * Exposes a POST endpoint that runs ServiceSetup.InitOnlineOrder, InitKdsServer and InitServer,
 * then answers with the JSON text true. Any exception from those calls becomes a 400 response
 * whose body is the exception message.
 */
using SimpleHttp;
using System;
using System.Net;
using static SimpleHttp.Route;

namespace ralnoTia.Routes.V1.Common {
    // Inside the namespace, so ServiceSetup below is SystemCache.ServiceSetup, not the type ralnoTia.ServiceSetup.
    using static ralnoTia.GlobalCache.SystemCache;

    public class ActiveThread : BaseRoute
    {
        private string route;
        public ActiveThread()
        {
            route = GetRoutePath(this);
            Add(route, new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    // The three calls run in this order. If one throws, the ones after it are
                    // skipped, and nothing the earlier ones did is undone here.
                    ServiceSetup.InitOnlineOrder();
                    ServiceSetup.InitKdsServer();
                    ServiceSetup.InitServer();

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse("true", myRequest, myResponse);
                }
                catch (Exception e) 
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }), ((SimpleHTTP.Common.HttpMethods.Method)SimpleHTTP.Common.HttpMethods.Method.POST).ToString());
        }
    }
}
