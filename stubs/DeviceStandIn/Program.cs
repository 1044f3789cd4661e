// Starts the V1400 cradle stand-in (see CradleStandIn.cs) until Ctrl+C or SIGTERM.
// Settings: --ip <IPv4 it reports and serves HTTP on> --mac <MAC> --http-port <port>
using DeviceStandIn;
using System.Net;
using System.Net.NetworkInformation;

var settings = new Dictionary<string, string>
{
    ["--ip"] = "127.0.0.1",
    ["--mac"] = "02:00:00:00:14:00",
    ["--http-port"] = "80"
};
for (int i = 0; i < args.Length; i += 2)
{
    if (!settings.ContainsKey(args[i]) || i + 1 == args.Length)
    {
        Console.WriteLine("Usage: DeviceStandIn [--ip 127.0.0.1] [--mac 02:00:00:00:14:00] [--http-port 80]");
        return 1;
    }
    settings[args[i]] = args[i + 1];
}

var standIn = new CradleStandIn(IPAddress.Parse(settings["--ip"]), PhysicalAddress.Parse(settings["--mac"]), int.Parse(settings["--http-port"]));
standIn.Start();
Console.WriteLine($"V1400 stand-in at {settings["--ip"]}, MAC {settings["--mac"]}: discovery on UDP {CradleStandIn.DiscoveryPort}, HTTP on port {settings["--http-port"]}");
await standIn.WaitForShutdownAsync();
standIn.Stop();
return 0;
