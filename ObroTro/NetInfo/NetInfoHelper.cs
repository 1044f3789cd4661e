using System.Net;
using System.Net.NetworkInformation;

namespace ObroTro.NetInfo
{
    /// <summary>
    /// Helper library for getting information about the local host network interfaces
    /// </summary>
    public static class NetInfoHelper
    {
        /// <summary>
        /// Gets a list of interface information for the network interfaces on the host
        /// device. Only currently active interfaces that are
        /// connected will be returned.
        /// </summary>
        /// <returns></returns>
        public static List<NetInterfaceInfo> GetNetworkInterfaces()
        {
            var output = new List<NetInterfaceInfo>();
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            // Interfaces come in the order the OS reports them; an interface with no unicast
            // addresses is still listed, with an empty IPs list.
            foreach (var iface in interfaces)
            {
                // Only look at interfaces that are up and not loopback
                if (iface.OperationalStatus == OperationalStatus.Up &&
                    iface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    var properties = iface.GetIPProperties();
                    IPAddress? ipv4 = null;
                    IPAddress? subnet = null;
                    IPAddress? gateway = null;
                    IPAddress? ipv6 = null;
                    var ips = new List<NetInterfaceIp>();
                    // One NetInterfaceIp is added per unicast address, and ipv4, subnet and ipv6
                    // keep their values across iterations, so an IPv4 address followed by an IPv6
                    // one yields two entries, the second holding both.
                    foreach (var ip in properties.UnicastAddresses)
                    {
                        var addressBytes = ip.Address.GetAddressBytes();
                        // The byte length tells the family: 4 for IPv4, 16 for IPv6.
                        if (addressBytes.Length == 4)
                        {
                            // found IPV4 properties
                            ipv4 = ip.Address;
                            subnet = ip.IPv4Mask;
                        }
                        else if (addressBytes.Length == 16)
                        {
                            // found IPV6 properties
                            ipv6 = ip.Address;
                        }

                        // there may only be one v4 gateway so cache this for reuse in the
                        // subnet object hierarchy.
                        var subnetGateway = properties.GatewayAddresses.FirstOrDefault(g => g.Address.GetAddressBytes().Length == 4);
                        // The same first IPv4 gateway is found on every pass; without one the
                        // field stays "NA".
                        if(subnetGateway != null)
                        {
                            gateway = subnetGateway.Address;
                        }

                        // build the temp subnet schema object using nullable types for null ip output
                        var subnetConfig = new NetInterfaceIp
                        {
                            IPV4Address = ipv4?.ToString() ?? "NA",
                            IPV4Subnet = subnet?.ToString() ?? "NA",
                            IPV4Gateway = gateway?.ToString() ?? "NA",
                            IPV6Address = ipv6?.ToString() ?? "NA",
                        };
                        ips.Add(subnetConfig);
                    }

                    // BitConverter.ToString gives "AA-BB-CC-DD-EE-FF", turned here into colon
                    // form; an interface without a hardware address gives "".
                    var mac = BitConverter.ToString(iface.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':');

                    output.Add(new NetInterfaceInfo()
                    {
                        Name = iface.Name,
                        IPs = ips,
                        MACAddress = mac,
                        InterfaceType = iface.NetworkInterfaceType.ToString()
                    });

                }
            }
            return output;
        }
    }
}
