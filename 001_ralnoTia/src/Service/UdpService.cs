/*
 * Shares a master machine's IPv4 address over a multicast group using static state and timers.
 * StartMaster joins the group and sends SendMasterIp at once and then every 5 seconds; each
 * datagram carries a sequence number, a byte length and the address text. StartClient binds to
 * PORT, joins the group and polls every 100 ms through ReceiveMasterIp, which checks and decodes
 * the datagram. Both sides raise static events with the address, and both Start methods assign the
 * same udpClient field.
 */
using System;

namespace ralnoTia.Service
{
    public class UdpService
    {
        private static System.Threading.Timer masterTimer;
        private static System.Threading.Timer receiveTimer;
        private static System.Net.Sockets.UdpClient udpClient;
        /// <summary>
        /// Read only when a Start method runs, so changing it later does not move an already
        /// started socket or the master's captured endpoint.
        /// </summary>
        public static string MULTICAST_IP = "239.255.1.1";
        public static int PORT = 9060;
        /// <summary>
        /// Incremented after each send; in C#'s default unchecked context it wraps past
        /// int.MaxValue to int.MinValue, and receivers only log it.
        /// </summary>
        private static int sequenceNumber = 0;

        public static event Action<string> OnMasterIpSent;
        public static event Action<string> OnMasterIpReceived;

        public static void StartMaster()
        {
            udpClient = new System.Net.Sockets.UdpClient();
            udpClient.JoinMulticastGroup(System.Net.IPAddress.Parse(MULTICAST_IP));
            System.Net.IPEndPoint endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(MULTICAST_IP), PORT);
            masterTimer = new System.Threading.Timer(SendMasterIp, endPoint, 0, 5000);
        }

        private static void SendMasterIp(object state)
        {
            string ipAddress = GetLocalIPAddress();
            byte[] ipBytes = System.Text.Encoding.UTF8.GetBytes(ipAddress);
            byte[] sequenceBytes = BitConverter.GetBytes(sequenceNumber);
            byte[] lengthBytes = BitConverter.GetBytes(ipBytes.Length);

            // Layout: 4-byte sequence, 4-byte length, then the UTF-8 address, with both ints in
            // the machine's byte order from BitConverter; an 11-character address makes a 4 + 4 +
            // 11 = 19-byte datagram.
            byte[] data = new byte[sequenceBytes.Length + lengthBytes.Length + ipBytes.Length];
            Buffer.BlockCopy(sequenceBytes, 0, data, 0, sequenceBytes.Length);
            Buffer.BlockCopy(lengthBytes, 0, data, sequenceBytes.Length, lengthBytes.Length);
            Buffer.BlockCopy(ipBytes, 0, data, sequenceBytes.Length + lengthBytes.Length, ipBytes.Length);

            System.Net.IPEndPoint endPoint = (System.Net.IPEndPoint)state;
            udpClient.Send(data, data.Length, endPoint);
            System.Diagnostics.Debug.WriteLine($"[Master] Sent IP: {ipAddress} to {MULTICAST_IP}:{PORT}");
            // Timer callbacks run on thread-pool threads, so handlers of both events are not
            // called on a UI thread.
            OnMasterIpSent?.Invoke(ipAddress); // Broadcast event
            sequenceNumber++;
        }

        public static void StartClient()
        {
            udpClient = new System.Net.Sockets.UdpClient(PORT);
            udpClient.JoinMulticastGroup(System.Net.IPAddress.Parse(MULTICAST_IP));
            receiveTimer = new System.Threading.Timer(ReceiveMasterIp, null, 0, 100);
        }

        private static void ReceiveMasterIp(object state)
        {
            // Checking Available first keeps the blocking Receive from stalling a timer thread
            // when nothing has arrived; each tick reads at most one datagram.
            if (udpClient.Available > 0)
            {
                System.Net.IPEndPoint endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, PORT);
                byte[] data = udpClient.Receive(ref endPoint);

                if (data == null || data.Length < 8)
                {
                    return;
                }

                int sequence = BitConverter.ToInt32(data, 0);
                int length = BitConverter.ToInt32(data, 4);
                // Rejects a negative or oversized length so the copy below stays inside the
                // datagram; a 19-byte datagram accepts lengths from 0 to 11.
                if (length < 0 || length > data.Length - 8)
                {
                    return;
                }
                byte[] ipBytes = new byte[length];
                Buffer.BlockCopy(data, 8, ipBytes, 0, length);

                string masterIp = System.Text.Encoding.UTF8.GetString(ipBytes);
                System.Diagnostics.Debug.WriteLine($"[Client] Received Master IP: {masterIp}, Sequence: {sequence}");
                OnMasterIpReceived?.Invoke(masterIp); // Broadcast event
            }
        }

        public static string GetLocalIPAddress()
        {
            // Picks the first IPv4, non-loopback address on an interface that is up, is not
            // loopback, tunnel, PPP or unknown type, and has at least one gateway.
            foreach (System.Net.NetworkInformation.NetworkInterface netInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                    netInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                    netInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel &&
                    netInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Ppp &&
                    netInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Unknown)
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation address in netInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(address.Address))
                        {
                            var gateways = netInterface.GetIPProperties().GatewayAddresses;
                            if (gateways.Count > 0)
                            {
                                return address.Address.ToString();
                            }
                        }
                    }
                }
            }
            // Fallback when no interface meets those tests, so the master then announces the
            // loopback address.
            return "127.0.0.1";
        }
    }
}
