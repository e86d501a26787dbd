/*
 * Listens for WebSocket clients and broadcasts text to them. A background accept loop hands each
 * connection to its own serving task, which adds the socket to the shared list and waits until the
 * client closes or fails. SendMessage reads the same list. The list is locked for every change and
 * read, and each socket is locked so a send and the close reply never overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using uServe.Utils;

namespace WebSocketService
{
    /// <summary>
    /// WebSocket server that front ends connect to, over HttpListener's WebSockets. The constructor
    /// starts listening on "ws://host:port/" and accepts clients in the background; SendMessage
    /// broadcasts one text message to every open client. Incoming messages are read and dropped.
    /// </summary>
    public class WSServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<WebSocket> sockets = new List<WebSocket>();

        /// <summary>The clients connected now (a copy).</summary>
        public List<WebSocket> allSockets
        {
            get { lock (sockets) { return sockets.Where(s => s.State == WebSocketState.Open).ToList(); } }
        }

        public WSServer(string address)
        {
            var uri = new Uri(address);
            listener.Prefixes.Add($"http://{uri.Host}:{uri.Port}/");
            listener.Start();
            Logger.Info("WebSocket server listening on " + address);
            // Not awaited: the constructor returns at once while clients are accepted on the
            // thread pool.
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception ex)
                {
                    // Once the listener has stopped, GetContextAsync throws; this ends the loop
                    // quietly instead of logging an error.
                    if (!listener.IsListening) return;
                    Logger.Error("WebSocket accept: " + ex.Message);
                    continue;
                }
                // Each client runs on its own task, so a long-lived connection never holds up the
                // next accept.
                _ = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest)
            {
                // Plain HTTP requests to the prefix are refused with 400.
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }
            WebSocket socket = null;
            try
            {
                socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
                lock (sockets) sockets.Add(socket);
                Logger.Info("WebSocket client connected: " + context.Request.RemoteEndPoint);
                var buffer = new byte[4096];
                while (socket.State == WebSocketState.Open)
                {
                    // The buffer is reused and the payload discarded; receiving only serves to
                    // notice a close or a dropped connection.
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // Locked like SendMessage's sends, so the close reply cannot interleave
                        // with a broadcast; it waits up to 2 s.
                        lock (socket) socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("WebSocket client dropped: " + ex.Message);
            }
            finally
            {
                // Runs on a normal close and on any failure alike, so no closed socket stays in
                // the list.
                if (socket != null) Remove(socket);
            }
        }

        private void Remove(WebSocket socket)
        {
            lock (sockets) sockets.Remove(socket);
            socket.Dispose();
        }

        /// <summary>Sends the text to every open client; a client that fails is dropped. Thread-safe.</summary>
        public void SendMessage(string message)
        {
            var data = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message ?? ""));
            List<WebSocket> targets;
            // A snapshot lets sends run outside the list lock and lets Remove change the list
            // during the loop.
            lock (sockets) targets = sockets.ToList();
            foreach (var socket in targets)
            {
                try
                {
                    if (socket.State != WebSocketState.Open) { Remove(socket); continue; }
                    // One send at a time per socket; a client that takes over 5 s is aborted.
                    lock (socket)
                    {
                        using var cts = new CancellationTokenSource(5000);
                        socket.SendAsync(data, WebSocketMessageType.Text, true, cts.Token).GetAwaiter().GetResult();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("WebSocket send failed, client dropped: " + ex.Message);
                    Remove(socket);
                }
            }
        }
    }
}
