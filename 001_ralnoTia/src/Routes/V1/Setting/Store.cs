/*
 * Provides one GET endpoint that returns the entries held in the "store" application setting,
 * without touching the database.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Routes.V1.Setting
{
    public class Store : BaseRoute
    {
        private string route;

        public Store()
        {
            route = base.GetRoutePath(this);

            //获取门店机器码数据
            Route.Add(route, delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // The config value goes through StringDecrypt, then is split on '|' with empty
                    // pieces dropped, so a result of "A|B||C" becomes ["A","B","C"]; any failure
                    // along the way falls into the 400 branch.
                    var result = ConfigurationManager.AppSettings["store"].StringDecrypt().Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToArray();
                    string body = SerializeData(result);

                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(body, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // Sends the exception message as a 400 body.
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
        }
    }
}
