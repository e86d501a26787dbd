/*
 * Registers a PUT handler at the route path plus a {TerminalID} segment. It closes that terminal's
 * batch through BLL.BTerminal.CloseBatch, passing the user ID taken from the Authorization header,
 * and sends the awaited BatchResponseModel through GZipResponse with status 200.
 */
using SimpleHttp;
using System;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Order;
using Payment;
using Payment.Models;
using FreeSql;
using System.Windows;
using Newtonsoft.Json;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Payments
{
    public class BatchTerminal : BaseRoute
    {
        private readonly string route;
        public BatchTerminal()
        {
            route = GetRoutePath(this);

            Route.Add(route + "/{TerminalID}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    string token = myRequest.Headers.Get("Authorization");
                    string userID = JWT_Token.GetToken(token);
                    uint terminalID = uint.Parse(data["TerminalID"]);

                    BatchResponseModel myEntity = new BatchResponseModel();
                    // The handler lambda is async, so exceptions raised while awaiting CloseBatch
                    // are still caught below and become a 400 with the message.
                    myEntity = await BLL.BTerminal.CloseBatch(userID, terminalID);

                    string json = SerializeData(myEntity);
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }




            }, Method.PUT.ToString());
        }
    }
}
