// Runs a compact discovery through DiscoveryClient over this machine's adapters and prints each
// device's IP and MAC. Given a local IPv4 address and its netmask, e.g. "127.0.0.1 255.0.0.0", it
// searches from that address only, broadcasting to its subnet.
using ObroTro.Discovery;
using ObroTro.Discovery.PrinoTecCompact;
using ObroTro.NetInfo;

var interfaces = NetInfoHelper.GetNetworkInterfaces();
if (args.Length == 2)
{
    interfaces = [new NetInterfaceInfo { Name = args[0], IPs = [new NetInterfaceIp { IPV4Address = args[0], IPV4Subnet = args[1] }] }];
}

var client = new DiscoveryClient<RTCCompactDiscoveryProtocol, RTCCompactDiscoveryResponse>(interfaces, 50505)
{
    UseLocalBroadcast = args.Length != 2,
    DiscoverySeconds = 2
};
await client.ExecuteSearch();

foreach (var device in client.Responses)
{
    Console.WriteLine($"Found {device.IPV4AddressStr}  MAC {device.Mac}");
}
if (client.Responses.Count == 0)
{
    Console.WriteLine("No devices found.");
}
