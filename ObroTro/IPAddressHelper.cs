using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ObroTro
{
    /// <summary>
    /// Helper methods for working with IPAddresses
    /// </summary>
    public static class IPAddressHelper
    {
        /// <summary>
        /// gets the standard netmask IP given a CIDR prefix
        /// </summary>
        /// <param name="prefix">the CIDR prefix length, 0 to 32</param>
        /// <returns>netmask, e.g. 255.255.255.0</returns>
        public static IpAddress GetNetmaskFromCidrPrefix(int prefix)
        {
            if (prefix < 0 || prefix > 32)
                throw new ArgumentOutOfRangeException("Prefix must be between 0 and 32");

            // Prefix 0 is handled apart because C# masks a uint shift count to five bits, so
            // uint.MaxValue << 32 would stay all ones instead of becoming zero.
            uint mask = prefix == 0 ? 0u : uint.MaxValue << (32 - prefix);
            // For prefix 24 the mask is 0xFFFFFF00; on a little-endian host BitConverter yields 00
            // FF FF FF, and reversing gives 255.255.255.0.
            return new IpAddress(BitConverter.GetBytes(mask).Reverse().ToArray());
        }


        /// <summary>
        /// gets the CIDR from a netmask
        /// </summary>
        /// <param name="netmask"></param>
        /// <returns></returns>
        public static ushort GetCidrPrefix(IpAddress netmask)
        {
            ushort cidrPrefix = 0;

            byte[] netBytes = netmask.ToBytes();

            for (int i = 0; i < netBytes.Length; i++)
            {
                byte value = netBytes[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((value & (1 << j)) == 0)
                        continue;
                    cidrPrefix++;
                }
            }

            return cidrPrefix;
        }

        /// <summary>
        /// gets the broadcast IP given subnet and IP4 address
        /// </summary>
        /// <param name="ipv4Address"></param>
        /// <param name="subnet"></param>
        /// <returns></returns>
        public static string GetBroadcastAddress(string ipv4Address, string subnet)
        {
            // IPAddress.Parse throws FormatException for text that is not an address.
            IPAddress ip = IPAddress.Parse(ipv4Address);
            IPAddress mask = IPAddress.Parse(subnet);
            byte[] ipAdressBytes = ip.GetAddressBytes();
            byte[] subnetMaskBytes = mask.GetAddressBytes();

            for (int i = 0; i < 4; i++)
            {
                byte bit = 1;
                for (int j = 0; j < 8; j++)
                {
                    if ((subnetMaskBytes[i] & bit) == 0)
                        ipAdressBytes[i] |= bit;
                    // bit runs 1, 2, ..., 128; the last doubling wraps the byte to 0 after the
                    // final test.
                    bit *= 2;
                }
            }

            return new IPAddress(ipAdressBytes).ToString();
        }

        /// <summary>
        /// get the first IPV4 address on an enabled interface to match any preferred 
        /// interface type.
        /// </summary>
        /// <param name="ifTypes">variable number of interface types to match</param>
        /// <returns></returns>
        public static string GetLocalIPv4(params NetworkInterfaceType[] ifTypes)
        {
            string output = "";
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            // The order of ifTypes is the priority: the first type with a usable address wins, and
            // an empty list or no match returns "".
            foreach (NetworkInterfaceType ifType in ifTypes)
            {
                foreach (NetworkInterface ni in interfaces)
                {
                    if (ni.NetworkInterfaceType == ifType && ni.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                var ip4 = ip.Address.ToString();
                                // skip 172.x and loopback addresses
                                if (!ip4.StartsWith("172") && !ip4.StartsWith("127"))
                                {
                                    output = ip4;
                                    // This break leaves only the address loop; the two checks
                                    // below carry the result out of the interface and type loops.
                                    break;
                                }
                            }
                        }
                    }

                    if(output != "")
                    {
                        break;
                    }
                }

                if(output != "")
                {
                    break;
                }
            }
            return output;
        }
    }
}
