/*
 * Relays requests to a third-party payment object for the liven provider. GET reads a paymentKey
 * header, builds ThirdPartyPay from it and returns the serialized result of GetResult("liven").
 * POST also reads that header and takes billAmount and nonce from a LivenPayModel body. It passes
 * the nonce in a JObject to Pay and returns the serialized result. Both routes reply 400 with the
 * exception message on any failure.
 */
using System;
using System.Net;
using uServe.Utils;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.ThirdPartyPayments;
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System.IO;
using System.Net.Http;
using FreeScheduler;

namespace ralnoTia.Routes.V1.ThirdPartyPayments
{
    public class LivenPay : BaseRoute
    {
        private string route;
        public LivenPay()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Headers.Get returns null when the header is absent, and that null goes
                    // straight into the constructor.
                    string paymentKey = myRequest.Headers.Get("paymentKey");
                    ThirdPartyPay pay = new ThirdPartyPay(paymentKey);
                    var result = pay.GetResult("liven");
                    string orderList = SerializeData(result);
                    myResponse.WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    GZipResponse(orderList, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);

                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader input = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {

                            // The key comes from the header, not the body. The body only supplies
                            // the amount and the nonce.
                            string paymentKey = myRequest.Headers.Get("paymentKey");
                            string bodyStr = input.ReadToEnd();
                            // A body that is not a JSON object throws here. A body of null gives a
                            // null model, and livenPay.nonce then throws; both cases end in 400.
                            LivenPayModel livenPay = JsonConvert.DeserializeObject<LivenPayModel>(bodyStr);
                            ThirdPartyPay thirdParty = new ThirdPartyPay(paymentKey);
                            // payData carries one property, nonce, for example {"nonce": "abc"}.
                            // billAmount goes to Pay as a separate argument.
                            JObject payData = new JObject();
                            payData.Add("nonce", livenPay.nonce);
                            var result = thirdParty.Pay(livenPay.billAmount, payData);
                            string orderList = SerializeData(result);
                            myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                            GZipResponse(orderList, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
        }
    }
}
