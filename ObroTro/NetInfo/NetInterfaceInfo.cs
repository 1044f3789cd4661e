namespace ObroTro.NetInfo
{
    /// <summary>
    /// Schema class for network interface information
    /// </summary>
    public class NetInterfaceInfo
    {
        /// <summary>
        /// GUID name assigned to the interface by the OS
        /// </summary>
        public string Name { get; set; } = "NA";

        /// <summary>
        /// List of IP configurations on an interface, which may be multiple for IPV6 structured names.
        /// </summary>
        public List<NetInterfaceIp> IPs { get; set; } = new List<NetInterfaceIp>();

        /// <summary>
        /// Hardware Media Access Control Identifier
        /// </summary>
        public string MACAddress { get; set; } = "NA";

        /// <summary>
        /// Type of interface, such as wireless802.11 or gigabit ethernet.
        /// </summary>
        public string InterfaceType { get; set; } = "Unknown";
    }

    /// <summary>
    /// Schema class for an interface IP configuration
    /// </summary>
    public class NetInterfaceIp
    {
        /// <summary>
        /// IPV4 address in the form A.B.C.D 
        /// </summary>
        public string IPV4Address { get; set; } = "NA";

        /// <summary>
        /// IPV4 subnet mask in the form A.B.C.D 
        /// </summary>
        public string IPV4Subnet { get; set; } = "NA";

        /// <summary>
        /// IPV4 gateway in the form A.B.C.D 
        /// </summary>
        public string IPV4Gateway { get; set; } = "NA";

        /// <summary>
        /// IPV6 address in the form XXXX:XXXX:XXXX:XXXX:XXXX:XXXX:XXXX:XXXX
        /// </summary>
        public string IPV6Address { get; set; } = "NA";
    }
}
