// Stand-in for the V1400 cradle (the PrinoTec Compact device), which can't be had here. It is not
// the device: it answers the compact discovery request and serves the identify API and a small page,
// built from its settings, so that the discovery tool can be run and tested against it.
using ObroTro;
using ObroTro.Discovery.PrinoTecCompact;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DeviceStandIn
{
    public class CradleStandIn
    {
        /// <summary>
        /// UDP port on which the device listens for discovery requests.
        /// </summary>
        public const int DiscoveryPort = 50505;

        private readonly IPAddress m_Address;
        private readonly PhysicalAddress m_Mac;
        private readonly int m_HttpPort;
        private UdpClient? m_UdpClient;
        private WebApplication? m_WebApp;

        /// <summary>
        /// Switched by POST /api/identify?enable=1|0.
        /// </summary>
        public bool Identify { get; private set; }

        public CradleStandIn(IPAddress address, PhysicalAddress mac, int httpPort)
        {
            m_Address = address;
            m_Mac = mac;
            m_HttpPort = httpPort;
        }

        public void Start()
        {
            // Bound to every local address so broadcasts are heard; the port may be shared with a
            // discovery client on the same machine.
            m_UdpClient = new UdpClient();
            m_UdpClient.ExclusiveAddressUse = false;
            m_UdpClient.Client.Bind(new IPEndPoint(IPAddress.Any, DiscoveryPort));
            _ = AnswerRequests(m_UdpClient);

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://{m_Address}:{m_HttpPort}");
            m_WebApp = builder.Build();
            m_WebApp.MapPost("/api/identify", (string enable) =>
            {
                if (enable != "1" && enable != "0")
                {
                    return Results.BadRequest();
                }
                Identify = enable == "1";
                Console.WriteLine($"Identify {(Identify ? "on" : "off")}");
                return Results.Ok();
            });
            m_WebApp.MapGet("/", () => Results.Content(
                $"<html><body><h1>V1400</h1><p>IP: {m_Address}</p><p>MAC: {m_Mac}</p><p>Identify: {(Identify ? "on" : "off")}</p></body></html>",
                "text/html"));
            m_WebApp.StartAsync().Wait();
        }

        /// <summary>
        /// Ends when the web host shuts down, as it does on Ctrl+C or SIGTERM.
        /// </summary>
        public Task WaitForShutdownAsync() => m_WebApp!.WaitForShutdownAsync();

        public void Stop()
        {
            m_UdpClient?.Dispose();
            m_WebApp?.StopAsync().Wait();
        }

        /// <summary>
        /// The reply layout that RTCCompactDiscoveryResponse.Parse reads, 0xE2 bytes in all.
        /// </summary>
        public byte[] BuildReply()
        {
            var reply = new byte[0xE2];
            new RTCCompactDiscoveryResponse().Header.CopyTo(reply, 0x00);
            NetMessageHelper.GetBytes((ushort)reply.Length).CopyTo(reply, 0x06);
            m_Mac.GetAddressBytes().CopyTo(reply, 0x08);
            m_Address.GetAddressBytes().CopyTo(reply, 0x0E);
            NetMessageHelper.PaddedASCIIByteArray("V1400", 32).CopyTo(reply, 0x80);
            return reply;
        }

        async Task AnswerRequests(UdpClient client)
        {
            try
            {
                while (true)
                {
                    var request = await client.ReceiveAsync();
                    // A reply carries the same signature as a request, so replies are passed over.
                    if (RTCCompactDiscoveryRequest.IsValid(request.Buffer) && !RTCCompactDiscoveryResponse.IsValid(request.Buffer))
                    {
                        await client.SendAsync(BuildReply(), request.RemoteEndPoint);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Stop closed the socket.
            }
        }
    }
}
