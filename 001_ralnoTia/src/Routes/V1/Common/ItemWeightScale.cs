/*
 * Serves a GET endpoint that reads the current weight from a scale and returns it as JSON. Each
 * request opens a new WeightScales on the port named by the "weight_scale" app setting, waits,
 * reads the weight into a WeightScaleMode, then serializes and gzips it. Any exception gives a 400
 * response carrying the exception message.
 */
using SimpleHttp;
using System;
using System.Configuration;
using System.Net;
using System.Threading;
using ralnoTia.Models;
using WeightScale;

namespace ralnoTia.Routes.V1.Common
{
    public class ItemWeightScale : BaseRoute
    {
        private string route;

        public ItemWeightScale()
        {
            route = GetRoutePath(this);

            // all
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    String PortName = ConfigurationManager.AppSettings["weight_scale"];
                    WeightScales WScale = new WeightScales(PortName);

                    // The 300 ms pause sits between creating the scale object and reading from it,
                    // so every request takes at least this long.
                    Thread.Sleep(300);

                    var weightScale = new WeightScaleMode();
                    weightScale.Weight = WScale.getWeightScale();

                    var resultString = SerializeData(weightScale);

                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);
                    GZipResponse(resultString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.BadRequest);
                    // The error body is the bare exception message, even though the content type
                    // says JSON.
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
        }
    }
}
