/*
 * Registers, when constructed, a POST route that runs InitCacheList.InitCache. It replies "1" with
 * OK on success, or BadRequest with the gzipped exception message on any failure.
 */
using System;
using System.Net;
using SimpleHttp;
using SimpleHTTP.Common;
using ralnoTia.Common;

namespace ralnoTia.Routes.V1.Common
{
    public class InitCache : BaseRoute
    {
        String route;
        public InitCache()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    InitCacheList.InitCache();
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    // Unlike the error path, the success body is not gzipped: AsText gets "1" with
                    // text/html as its type.
                    myResponse.AsText("1", "text/html");
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }


            }, HttpMethods.Method.POST.ToString());
        }
    }
}
