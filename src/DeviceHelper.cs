/*
 * Identifies this machine to the web server by the MAC address of its first working network adapter.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace IxveTor
{
    public static class DeviceHelper
    {
        /// <summary>
        /// MAC address of the first adapter that is up and not a loopback, as 12 hex digits; empty when none.
        /// </summary>
        public static string GetMacAddress()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                n.GetPhysicalAddress().GetAddressBytes().Length > 0);
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }
    }
}
