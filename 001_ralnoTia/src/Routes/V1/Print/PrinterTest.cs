/*
 * Registers a GET endpoint whose last path segment names a printer. The URL-decoded name is passed
 * to PrinterTestTemplate in a background task, and 200 with an empty body is returned at once.
 */
using SimpleHttp;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrinterTest : BaseRoute
    {
        private string route;
        public PrinterTest()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route+"/{printer}", (myRequest, myResponse, data) => {
                try
                {
                    // Not awaited, so template errors never reach the catch; the catch only sees
                    // failures that happen before the task starts.
                    Task.Run(() => {
                        new PrinterTestTemplate(HttpUtility.UrlDecode(data["printer"]));
                    });




                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK)
                            .AsText("", "text/html");
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

        }
    }
}
