// Stand-in for the small TCP wrapper SocketLibrary, over System.Net.Sockets: ConnectedSocket sends and
// receives UTF-8 text on a connected TCP socket, SocketListener accepts them.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SocketLibrary
{
    public class ConnectedSocket : IDisposable
    {
        public Socket UnderlyingSocket { get; }

        /// <summary>Connects to host (a name or an address) on port.</summary>
        public ConnectedSocket(string host, int port)
        {
            UnderlyingSocket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            UnderlyingSocket.Connect(host, port);
        }

        internal ConnectedSocket(Socket accepted)
        {
            UnderlyingSocket = accepted;
        }

        public void Send(string message)
        {
            UnderlyingSocket.Send(Encoding.UTF8.GetBytes(message));
        }

        /// <summary>
        /// Blocks for data and returns what has arrived: up to bufferSize bytes, plus whatever else is
        /// already waiting. Throws when the peer has closed the connection.
        /// </summary>
        public string Receive(int bufferSize)
        {
            var buffer = new byte[bufferSize];
            int count = UnderlyingSocket.Receive(buffer);
            if (count == 0) throw new SocketException((int)SocketError.ConnectionReset);
            using var received = new MemoryStream();
            received.Write(buffer, 0, count);
            while (UnderlyingSocket.Available > 0 && (count = UnderlyingSocket.Receive(buffer)) > 0)
                received.Write(buffer, 0, count);
            return Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
        }

        public void Dispose()
        {
            try { UnderlyingSocket.Shutdown(SocketShutdown.Both); } catch (SocketException) { } catch (ObjectDisposedException) { }
            UnderlyingSocket.Close();
        }
    }

    public class SocketListener
    {
        private readonly Socket socket;

        /// <summary>Listens on ip (an address or a host name) and port.</summary>
        public SocketListener(int port, string ip, int backlog)
        {
            IPAddress address = IPAddress.TryParse(ip, out IPAddress parsed)
                ? parsed
                : Dns.GetHostAddresses(ip).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(address, port));
            socket.Listen(backlog);
        }

        /// <summary>Blocks until a client connects.</summary>
        public ConnectedSocket Accept() => new ConnectedSocket(socket.Accept());
    }
}
