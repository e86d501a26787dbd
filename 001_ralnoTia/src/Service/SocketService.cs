/*
 * Accepts socket connections on a background thread and relays selected messages to the WS
 * broadcaster. The constructor works out the address the same way Notification does, then starts
 * the listener. Each accepted ConnectedSocket is stored in
 * GlobalCache.SocketCache.socketClientConnectionList under its remote endpoint string and served
 * by its own receive thread. Each received string is parsed as a SocketMessage JSON, forwarded
 * unchanged when its code is listed, and answered with "ok". A receive failure logs, removes the
 * cache entry and disposes the socket.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Threading;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Models;
using SocketLibrary;

namespace ralnoTia.Service
{
    public class SocketService
    {
        /// <summary>
        /// Assigned once in the constructor and then read by the listener thread.
        /// </summary>
        private readonly string serverIp;
        private readonly int port;

        public SocketService()
        {
            serverIp = ConfigurationManager.AppSettings["server_address"];
            if (serverIp.Contains("localhost"))
            {
                string ipAddress = IpHelper.GetLocalIPAddress();
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    serverIp = serverIp.Replace("localhost", ipAddress);
                }
            }
            port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);

            // Called last, so serverIp and port are already set when the thread uses them.
            StartListener();
        }

        private void StartListener()
        {
            // This try covers only creating and starting the thread. Errors from Accept are caught
            // inside the loop.
            try
            {
                Thread listenerThread = new Thread(() =>
                {
                    SocketListener listener = new SocketListener(port, serverIp, 10);
                    // The loop never ends. A failed Accept is logged and listening goes on.
                    while (true)
                    {
                        try
                        {
                            ConnectedSocket connection = listener.Accept();
                            AddConnection(connection);
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception("Listener error: " + ex.Message);
                        }
                    }
                })
                {
                    // As a background thread, the listener does not keep the process alive.
                    IsBackground = true
                };
                listenerThread.Start();
            }
            catch (Exception ex)
            {
                Logger.Exception("StartListener error: " + ex.Message);
            }
        }

        private void AddConnection(ConnectedSocket connection)
        {
            try
            {
                GlobalCache.SocketCache.socketClientConnectionList.Add(
                    connection.UnderlyingSocket.RemoteEndPoint.ToString(), connection);

                Thread receiveThread = new Thread(Recv)
                {
                    IsBackground = true
                };
                receiveThread.Start(connection);
            }
            catch (Exception ex)
            {
                Logger.Exception("AddConnection error: " + ex.Message);
                // If caching or starting the thread throws, the connection is closed here so it is
                // not left open without a reader.
                connection?.Dispose();
            }
        }

        private static void Recv(object socketClientPara)
        {
            // Thread.Start passes an object, so it is cast back. Any other type ends the thread at
            // once.
            var socketServer = socketClientPara as ConnectedSocket;
            if (socketServer == null) return;

            try
            {
                while (true)
                {
                    // Empty results are skipped and the loop reads again. Only an exception ends
                    // the loop, and that leads to RemoveConnection.
                    string receivedMessage = socketServer.Receive(1024);
                    if (string.IsNullOrEmpty(receivedMessage))
                    {
                        continue;
                    }

                    ProcessReceivedMessage(socketServer, receivedMessage);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Recv error: " + ex.Message);
                RemoveConnection(socketServer);
            }
        }

        private static void ProcessReceivedMessage(ConnectedSocket socketServer, string receivedMessage)
        {
            try
            {
                var socketMessage = JsonConvert.DeserializeObject<SocketMessage>(receivedMessage);
                // A payload that deserializes to null returns early and gets no "ok" reply.
                if (socketMessage == null) return;

                // For the listed codes the original received string is broadcast, not a
                // re-serialized copy. Other codes are dropped but still acknowledged.
                switch (socketMessage.Code)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 9:
                    case 11:
                    case 13:
                    case 14:
                        ServerNotifyClient(receivedMessage);
                        break;
                    default:
                        break;
                }

                // Sent for every non-null parsed message. A parse or send exception is only
                // logged, and the receive loop goes on.
                socketServer.Send("ok");
            }
            catch (Exception ex)
            {
                Logger.Exception("ProcessReceivedMessage error: " + ex.Message);
            }
        }

        private static void RemoveConnection(ConnectedSocket socketServer)
        {
            // The cache entry is removed only when an endpoint can still be read. The socket is
            // disposed either way.
            if (socketServer?.UnderlyingSocket?.RemoteEndPoint != null)
            {
                GlobalCache.SocketCache.socketClientConnectionList.Remove(
                    socketServer.UnderlyingSocket.RemoteEndPoint.ToString());
            }
            socketServer?.Dispose();
        }

        /// <summary>
        /// 廣播給連接的線端
        /// </summary>
        protected static void ServerNotifyClient(string socketMessage)
        {
            // Sends the raw JSON text to every client held by GlobalCache.WSCache.WS.
            GlobalCache.WSCache.WS.SendMessage(socketMessage);
        }
    }
}
