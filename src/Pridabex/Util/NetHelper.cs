using System.Net;
using System.Net.Sockets;

namespace Pridabex.Util
{
    public static class NetHelper
    {
        // This host's first IPv4 address, or "" when it has none.
        public static string GetIpAddr()
        {
            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }

            return "";
        }
    }
}
