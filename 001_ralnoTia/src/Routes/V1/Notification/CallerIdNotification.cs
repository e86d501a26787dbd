/*
 * Turns an incoming phone number into a websocket broadcast: a GET on the route with the number in
 * the path queues a SocketMessage with code 14, text "Caller Id" and the number as Data, then
 * sends it to clients through WSCache.WS. The HTTP caller gets "1" right away, without waiting for
 * the broadcast.
 */
using System;
using System.Threading.Tasks;
using SimpleHttp;
using SimpleHTTP.Common;
using System.Net;
using System.Net.Sockets;
using ralnoTia;
using ralnoTia.Entity.Common;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.ComponentModel.Design;
using ralnoTia.Models;
using ralnoTia.GlobalCache;


namespace ralnoTia.Routes.V1.Notification
{
    public class CallerIdNotification : BaseRoute
    {
        private string route;
        public CallerIdNotification()
        {
            route = GetRoutePath(this);

            Route.Add($"{route}/{{tel}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The message is sent on a pool thread after the response may already be
                    // written; an exception thrown inside this task is not caught by the catch
                    // below, so the caller still receives 200.
                    Task.Run(() =>
                    {
                        SocketMessage message = new SocketMessage();
                        message.Code = 14;
                        message.Message = "Caller Id";
                        // The tel segment is passed on as text, with no parsing or check of its
                        // format.
                        message.Data = data["tel"];

                        string jsonStr = SerializeData(message);
                        WSCache.WS.SendMessage(jsonStr);
                    });

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse("1", myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
        }
    }
}
