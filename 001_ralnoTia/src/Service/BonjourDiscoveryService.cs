/*
 * Advertises this machine over multicast DNS as a _uservemain._tcp service, so clients on the
 * local network can find it. A single instance is created through Initialize and reached via
 * Instance. Start builds a service profile from the local IPv4 address used for outbound traffic
 * and the configured client port, then advertises it. Stop or Dispose tears the advertiser down.
 * The isRunning flag makes a repeated Start or Stop return early.
 */
using Makaretu.Dns;
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using uServe.Utils;

namespace ralnoTia.Service
{
    public class BonjourDiscoveryService : IDisposable
    {
        public static BonjourDiscoveryService Instance { get; private set; }

        private Makaretu.Dns.ServiceDiscovery sd;
        private Makaretu.Dns.ServiceProfile profile;
        private bool isRunning;

        private const string SERVICE_NAME = "_uservemain._tcp";
        private bool disposedValue;
        private readonly string instanceName;

        public static void Initialize()
        {
            // Creates the instance only on the first call; later calls keep the existing one.
            if (Instance == null)
            {
                Instance = new BonjourDiscoveryService();
            }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so the port is read as soon as the
        /// instance is created; a missing or non-numeric client_port gives 8888.
        /// </summary>
        private readonly int clientPort = GetPortFromConfig("client_port", 8888);

        private BonjourDiscoveryService()
        {

            // The name carries the creation time formatted as yyyyMMdd_HHmmss, so separate runs
            // advertise distinct instance names.
            instanceName = $"melraVia_{DateTime.Now:yyyyMMdd_HHmmss}";
        }

        private static int GetPortFromConfig(string key, int defaultValue)
        {
            try
            {
                string portValue = ConfigurationManager.AppSettings[key];
                if (!int.TryParse(portValue, out int port))
                {
                    port = defaultValue;
                }
                return port;
            }
            catch (Exception ex)
            {
                Logger.Exception($"Error reading port configuration: {ex.Message}");
                return defaultValue;
            }
        }

        public void Start()
        {
            // A second Start while already advertising does nothing.
            if (isRunning) return;

            try
            {
                // Get local IPv4 address
                string localIP = GetLocalIPv4Address();
                if (string.IsNullOrEmpty(localIP))
                {
                    throw new Exception("Could not determine local IPv4 address");
                }

                // The profile lists only this one IPv4 address, so clients resolve the service to
                // it.
                profile = new ServiceProfile(instanceName, SERVICE_NAME, (ushort)clientPort,
                    new[] { IPAddress.Parse(localIP) });

                sd = new ServiceDiscovery();
                sd.Advertise(profile);

                sd.ServiceDiscovered += (s, serviceName) =>
                {
                    Logger.Info($"Service discovered: {serviceName}");
                };

                isRunning = true;
                Logger.Info($"Bonjour service advertised on port {clientPort}, main IPv4: {localIP}, instance: {instanceName}");

            }
            catch (Exception ex)
            {
                Logger.Exception("Failed to start Bonjour service: " + ex.Message);
                Stop();
                // Rethrows after logging, so the caller of Start sees the failure.
                throw;
            }
        }

        public void Stop()
        {
            if (!isRunning) return;

            try
            {
                // Disposing the ServiceDiscovery ends the advertisement; a later Start creates a
                // fresh one.
                sd?.Dispose();
                isRunning = false;
                Logger.Info("Bonjour discovery service stopped");
            }
            catch (Exception ex)
            {
                Logger.Exception("Error stopping Bonjour service: " + ex.Message);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Stop();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {

            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private string GetLocalIPv4Address()
        {
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
                {
                    // Connecting a UDP socket sends no packets. It only makes the OS pick a route,
                    // and the socket's local endpoint then holds the IPv4 address of the interface
                    // that would reach 8.8.8.8.
                    socket.Connect("8.8.8.8", 65530);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    return endPoint.Address.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // A null here makes Start throw.
                return null;
            }
        }
    }
}
