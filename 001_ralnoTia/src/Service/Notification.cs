/*
 * Sends one-way notifications to a socket server without blocking the caller. Each NotifyClient
 * overload queues work with Task.Run. The work reads server_address and socket_port from app
 * settings, puts the local IP in place of "localhost", wraps the payload in a SocketMessage and
 * turns it into JSON through SerializeData. It then opens a ConnectedSocket, sends the string once
 * and disposes the socket. Send failures only reach the console, and callers never see them.
 */
using Newtonsoft.Json;
using SocketLibrary;
using System;
using System.Configuration;
using System.Threading.Tasks;
using ralnoTia.Models;

namespace ralnoTia.Service
{
    public class Notification
    {
        /// <summary>
        /// 更新客戶端桌位相關訊息
        /// </summary>
        public static void NotifyClient(ulong OrderId = 0L, int code = 1)
        {
            // Nothing awaits this task, so the method returns before the message is sent, and the
            // caller can't tell whether delivery happened.
            Task.Run(() =>
            {
                string serverIp = ConfigurationManager.AppSettings["server_address"];

                if (serverIp.Contains("localhost"))
                {
                    string ipAddress = Common.IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        serverIp = serverIp.Replace("localhost", ipAddress);
                    }
                }
                // int.Parse throws if the setting is missing or not numeric. This line is outside
                // the try, so that exception stays inside the unobserved task.
                int port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);

                var data = new SocketMessage();
                // This overload carries only the order id. TableId stays null and OperatorId stays
                // 0, so receivers get no table or operator information.
                var orderdata = new WebSocketOrder
                {
                    OrderId = OrderId,
                    TableId = null,
                    OperatorId = 0,
                };

                // Message is always "Ok", so Code is what tells receivers the kind of event.
                // SocketService forwards only codes 1, 2, 3, 9, 11, 13 and 14.
                data.Code = code;
                data.Message = "Ok";
                data.Data = orderdata;

                string sData = SerializeData(data);

                try
                {
                    // A new connection is opened for each notification and disposed right after
                    // its single Send.
                    using (ConnectedSocket connectedSocket = new ConnectedSocket(serverIp, port))
                    {
                        connectedSocket.Send(sData);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            });
        }
        /// <summary>
        /// Follows the same path as the order-only overload but fills in the table and operator
        /// ids.
        /// </summary>
        public static void NotifyClient(ulong OrderId = 0L, uint? TableId = null, uint operatorID = 0u , int code = 1)
        {
            Task.Run(() =>
            {
                string serverIp = ConfigurationManager.AppSettings["server_address"];

                if (serverIp.Contains("localhost"))
                {
                    string ipAddress = Common.IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        serverIp = serverIp.Replace("localhost", ipAddress);
                    }
                }
                int port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);

                var data = new SocketMessage();
                var orderdata = new WebSocketOrder
                {
                    OrderId = OrderId,
                    TableId = TableId,
                    OperatorId = operatorID,
                };

                data.Code = code;
                data.Message = "Ok";
                data.Data = orderdata;

                string sData = SerializeData(data);

                try
                {
                    using (ConnectedSocket connectedSocket = new ConnectedSocket(serverIp, port))
                    {
                        connectedSocket.Send(sData);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            });
        }

        /// <summary>
        /// 回傳 WS
        /// </summary>
        public static void NotifyClient(System.Collections.Generic.List<ulong> data = null , int code = 1, bool alarm = false)
        {
            // Same connection flow as the other overloads, but the message carries a plain id list
            // instead of a WebSocketOrder.
            Task.Run(() =>
            {
                string serverIp = ConfigurationManager.AppSettings["server_address"];

                if (serverIp.Contains("localhost"))
                {
                    string ipAddress = Common.IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        serverIp = serverIp.Replace("localhost", ipAddress);
                    }
                }
                int port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);

                var sData = new SocketMessage();
                sData.Code = code;
                sData.Message = "Ok";
                // The list becomes Data directly, so the JSON holds an array, or null when the
                // default is used.
                sData.Data = data;
                // Alarm is set only by this overload, so the other overloads send the
                // SocketMessage default.
                sData.Alarm = alarm;

                string sDataString = SerializeData(sData);

                try
                {
                    using (ConnectedSocket connectedSocket = new ConnectedSocket(serverIp, port))
                    {
                        connectedSocket.Send(sDataString);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            });
        }

        /// <summary>
        /// 將資料序列化為 JSON
        /// </summary>
        protected static string SerializeData(Object Value) => JsonConvert.SerializeObject(Value);
    }
}
