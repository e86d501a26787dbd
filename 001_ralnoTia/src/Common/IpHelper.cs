namespace ralnoTia.Common
{
    public static class IpHelper
    {
        /// <summary>The LAN IPv4 address, as UdpService finds it ("127.0.0.1" when there is none).</summary>
        public static string GetLocalIPAddress()
        {
            return Service.UdpService.GetLocalIPAddress();
        }
    }
}
