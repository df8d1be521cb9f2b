using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace EvlaNia.Helpers
{
    public static class NetworkHelper
    {
        /// <summary>
        /// The first IPv4 address of a network interface that is up, not the loopback one;
        /// empty when there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var address = ActiveInterfaces()
                .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? "" : address.Address.ToString();
        }

        /// <summary>
        /// The hardware address of the first interface that is up, as hex digits.
        /// </summary>
        public static string GetMacAddress()
        {
            var nic = ActiveInterfaces().FirstOrDefault();
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }

        private static System.Collections.Generic.IEnumerable<NetworkInterface> ActiveInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }
}
