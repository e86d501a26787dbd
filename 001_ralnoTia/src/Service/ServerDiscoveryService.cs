/*
 * Answers UDP discovery broadcasts so clients can find this server's address and port. Initialize
 * creates one shared Instance. StartAsync makes a broadcast-enabled UdpClient, marks the service
 * running and starts a listener without awaiting it. The listener binds to the UDP port and
 * answers each exact DISCOVER_SERVER message with this machine's IPv4 address and the client port.
 * Stop cancels the token and closes the socket, which ends the loop, and the isRunning flag turns
 * repeated StartAsync or Stop calls into no-ops.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;
using uServe.Utils;

namespace ralnoTia.Service
{
    public class ServerDiscoveryService
    {
        /// <summary>
        /// Falls back to defaultValue when the appSettings key is missing or not an integer, since
        /// a missing key yields null, which TryParse rejects.
        /// </summary>
        private static int GetPortFromConfig(string key, int defaultValue)
        {
            if (!int.TryParse(ConfigurationManager.AppSettings[key], out int port))
            {
                port = defaultValue; // Default port if not specified or invalid
            }
            return port;
        }

        // Read port from App.config or use default value
        private readonly int udpPort = GetPortFromConfig("udp_port", 9002);
        private readonly int clientPort = GetPortFromConfig("client_port", 8888);
        private const string BROADCAST_ADDR = "255.255.255.255";
        
        private UdpClient udpClient;
        private bool isRunning;
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Set only by Initialize and null until then, so Initialize must run before any use of
        /// Instance.
        /// </summary>
        public static ServerDiscoveryService Instance { get; private set; }

        public static void Initialize()
        {
            if (Instance == null)
            {
                Instance = new ServerDiscoveryService();
            }
        }

        private ServerDiscoveryService()
        {
            // Replaced on each start, so a cancellation from Stop does not carry over.
            cancellationTokenSource = new CancellationTokenSource();
        }

        public async Task StartAsync()
        {
            if (isRunning) return;

            try
            {
                cancellationTokenSource = new CancellationTokenSource();
                udpClient = new UdpClient();
                udpClient.EnableBroadcast = true;
                
                isRunning = true;
                // The returned task is discarded, but the listener catches and logs its own
                // exceptions, so none escape it.
                _ = ListenForDiscoveryRequestsAsync(cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Stop();
            }
        }

        private async Task ListenForDiscoveryRequestsAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Binds on every local interface to udpPort, which is 9002 unless configured.
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, udpPort));

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        var result = await udpClient.ReceiveAsync();
                        string message = Encoding.ASCII.GetString(result.Buffer);

                        // The comparison is exact and case-sensitive, so a request with extra
                        // bytes such as a trailing newline gets no reply.
                        if (message == "DISCOVER_SERVER")
                        {
                            string localIP = GetLocalIPAddress();
                            if (!string.IsNullOrEmpty(localIP))
                            {
                                // Send both IP and port number
                                string responseString = $"{localIP}:{clientPort}";
                                byte[] response = Encoding.ASCII.GetBytes(responseString);
                                await udpClient.SendAsync(response, response.Length, result.RemoteEndPoint);
                                Logger.Info($"Sent server IP and port {responseString} to {result.RemoteEndPoint}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Per-datagram failures are logged and the loop goes on; after Stop closes
                        // the client, the pending receive throws here and the already-cancelled
                        // token then ends the loop.
                        Logger.Exception(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        private string GetLocalIPAddress()
        {
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    // Connecting a datagram socket sends no packet; it only makes the OS choose
                    // the route and local interface, whose address LocalEndPoint then reports.
                    socket.Connect("8.8.8.8", 65530);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    return endPoint?.Address.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                return null;
            }
        }

        public void Stop()
        {
            if (!isRunning) return;

            try
            {
                // Cancelling before closing matters: the close makes the pending receive fail, and
                // the loop must see cancellation then to exit.
                cancellationTokenSource.Cancel();
                udpClient?.Close();
                udpClient?.Dispose();
                isRunning = false;
                Logger.Info("Server discovery service stopped");
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
    }
}
