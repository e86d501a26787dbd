/*
 * Registers, when constructed, a POST route that lists every file path in the assets/images/icons
 * folder under the application base directory plus the configured fileFolder setting, and sends it
 * as gzipped JSON. Any exception instead yields BadRequest with its message.
 */
using System;
using System.Configuration;
using System.Net;
using SimpleHttp;
using SimpleHTTP.Common;

namespace ralnoTia.Routes.V1.Common
{
    public class IconList : BaseRoute
    {
        String route;
        string fileFolder;
        public IconList()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The path is rebuilt on every request; a missing fileFolder setting just
                    // drops that segment.
                    fileFolder = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["fileFolder"] + "/assets/images/icons/";
                    // GetFiles returns full paths from the top folder only. A missing folder
                    // throws into the catch.
                    string[] fileList = System.IO.Directory.GetFiles(fileFolder);

                    string jsonStr = SerializeData(fileList);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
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
