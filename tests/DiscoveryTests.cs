/*
 * Exercises the discovery stack end to end on loopback, then checks each protocol's byte rules in
 * isolation. The first two tests start a CradleStandIn, which answers requests on UDP 50505, and
 * let a DiscoveryAgent or DiscoveryClient find it. The agent tests use port 7070 for the agent's
 * own socket, with a bare UdpClient playing device or listener. The remaining tests build replies
 * in memory, with CompactReply or each response type's ToByteArray, and feed them to Parse,
 * Matches or HandleReply. The shared ports depend on the assembly-wide setting that keeps tests
 * from running at once.
 */
using DeviceStandIn;
using ObroTro.Discovery;
using ObroTro.Discovery.PrinoTecCompact;
using ObroTro.Discovery.PrinoTecPro;
using ObroTro.Discovery.RTCDemo;
using ObroTro.NetInfo;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Discovery on loopback against the device stand-in, then each protocol's rules.
/// </summary>
public class DiscoveryTests
{
    static readonly PhysicalAddress StandInMac = PhysicalAddress.Parse("02:00:00:00:14:00");

    /// <summary>
    /// The program's Search as MainViewModel.DoDiscovery joins it, with 127.255.255.255 in place of
    /// 255.255.255.255.
    /// </summary>
    [Fact]
    public async Task SearchFindsTheStandInAndIgnoresOtherDatagrams()
    {
        var standIn = new CradleStandIn(IPAddress.Loopback, StandInMac, 18090);
        standIn.Start();
        var protocol = new RTCCompactDiscoveryProtocol();
        var agent = new DiscoveryAgent<RTCCompactDiscoveryProtocol>();
        try
        {
            agent.Start(IPAddress.Loopback, new[] { 50505 }, new[] { "127.255.255.255" }, 7070, protocol);
            using (var other = new UdpClient())
            {
                // A request, not a reply, arrives at the agent's port; the compact protocol's
                // Matches rejects requests, so it must not add to Replies.
                await other.SendAsync(new RTCCompactDiscoveryRequest().ToByteArray(), new IPEndPoint(IPAddress.Loopback, 7070));
            }
            await Task.Delay(1500);
        }
        finally
        {
            // Stopping in finally frees ports 7070 and 50505 for later tests even when a step
            // throws.
            agent.Stop();
            standIn.Stop();
        }

        var reply = Assert.Single(protocol.Replies);
        Assert.Equal("127.0.0.1", reply.IPV4AddressStr);
        Assert.Equal(StandInMac, reply.Mac);
    }

    [Fact]
    public async Task DiscoveryClientKeysResponsesByIpAndCompletesOnce()
    {
        var standIn = new CradleStandIn(IPAddress.Loopback, StandInMac, 18091);
        standIn.Start();
        // NetInfoHelper leaves loopback out of its listing, so the interface is built by hand.
        var loopback = new NetInterfaceInfo { Name = "lo", IPs = { new NetInterfaceIp { IPV4Address = "127.0.0.1", IPV4Subnet = "255.0.0.0" } } };
        var client = new DiscoveryClient<RTCCompactDiscoveryProtocol, RTCCompactDiscoveryResponse>(new List<NetInterfaceInfo> { loopback }, CradleStandIn.DiscoveryPort)
        {
            UseLocalBroadcast = false,
            DiscoverySeconds = 2
        };
        int completed = 0;
        // Counts SearchComplete raises; StopSearch after ExecuteSearch has finished must not raise
        // it a second time.
        client.SearchComplete += (s, e) => completed++;
        try
        {
            await client.ExecuteSearch();
            client.StopSearch();
        }
        finally
        {
            standIn.Stop();
        }

        var response = Assert.Single(client.Responses);
        Assert.Equal("127.0.0.1", response.IPV4AddressStr);
        Assert.Equal(1, completed);
    }

    [Fact]
    public async Task StartSearchAgainStopsTheEarlierAgents()
    {
        var loopback = new NetInterfaceInfo { Name = "lo", IPs = { new NetInterfaceIp { IPV4Address = "127.0.0.1", IPV4Subnet = "255.0.0.0" } } };
        var client = new DiscoveryClient<RTCCompactDiscoveryProtocol, RTCCompactDiscoveryResponse>(new List<NetInterfaceInfo> { loopback }, 7070)
        {
            UseLocalBroadcast = false
        };
        // The second StartSearch must stop the agents the first one started, so that after
        // StopSearch none is left receiving.
        client.StartSearch();
        client.StartSearch();
        client.StopSearch();

        using (var device = new UdpClient())
        {
            // Plays a device answering on port 7070 after the search is stopped; any agent still
            // receiving would put this into Responses.
            await device.SendAsync(CompactReply(), new IPEndPoint(IPAddress.Loopback, 7070));
        }
        await Task.Delay(300);
        Assert.Empty(client.Responses);
    }

    /// <summary>
    /// Stop then Start within one send interval, and Stop while the loop is sending.
    /// </summary>
    [Fact]
    public async Task AgentRestartKeepsOneSendLoopAndNoStaleFailure()
    {
        // Stands where the device would be and counts every request datagram that reaches 50505.
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 50505));
        var agent = new DiscoveryAgent<RTCCompactDiscoveryProtocol> { SendIntervalMS = 100 };
        agent.Start(IPAddress.Loopback, new[] { 50505 }, new[] { "127.0.0.1" }, 7070, new RTCCompactDiscoveryProtocol());
        agent.Stop();
        // Restarting within the 100 ms interval must not leave the first send loop running beside
        // the new one.
        agent.Start(IPAddress.Loopback, new[] { 50505 }, new[] { "127.0.0.1" }, 7070, new RTCCompactDiscoveryProtocol());
        int received = 0;
        // The token cancels ReceiveAsync after 1000 ms, and the catch below ends the counting
        // loop.
        using (var window = new CancellationTokenSource(1000))
        {
            try
            {
                while (true)
                {
                    await listener.ReceiveAsync(window.Token);
                    received++;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
        agent.Stop();
        // One loop sends about 10 requests in the second, two loops about 20.
        Assert.InRange(received, 5, 14);

        // With a 1 ms interval and 200 destinations per round, each Stop below is likely to land
        // while the loop is mid-send. The test passes only if no Stop throws a failure left over
        // from an earlier loop.
        agent.SendIntervalMS = 1;
        string[] manyAddresses = Enumerable.Repeat("127.0.0.1", 200).ToArray();
        for (int i = 0; i < 5; i++)
        {
            agent.Start(IPAddress.Loopback, new[] { 50505 }, manyAddresses, 7070, new RTCCompactDiscoveryProtocol());
            Thread.Sleep(30);
            agent.Stop();
        }
    }

    /// <summary>
    /// A failed send loop is thrown once by Stop, which closes the socket; a failed bind leaves the
    /// agent stopped. Either way the agent starts again.
    /// </summary>
    [Fact]
    public void AgentStartsAgainAfterAFailedSendLoopOrBind()
    {
        var agent = new DiscoveryAgent<RTCCompactDiscoveryProtocol>();
        // The destination not-an-address can't be parsed, so the send loop fails with
        // FormatException; the sleep gives it time to fail.
        agent.Start(IPAddress.Loopback, new[] { 50505 }, new[] { "not-an-address" }, 7070, new RTCCompactDiscoveryProtocol());
        Thread.Sleep(200);
        // Stop hands that loop failure to the caller.
        Assert.Throws<FormatException>(() => agent.Stop());

        using (new UdpClient(new IPEndPoint(IPAddress.Loopback, 7070)))
        {
            Assert.Throws<SocketException>(() => agent.Start(IPAddress.Loopback, new[] { 50505 }, new[] { "127.0.0.1" }, 7070, new RTCCompactDiscoveryProtocol()));
        }
        // Once the port is released, Start works again, and Stop does not throw the earlier
        // FormatException a second time.
        agent.Start(IPAddress.Loopback, new[] { 50505 }, new[] { "127.0.0.1" }, 7070, new RTCCompactDiscoveryProtocol());
        agent.Stop();
    }

    [Fact]
    public async Task AgentGoesOnReceivingAfterAReplyHandlerFails()
    {
        var protocol = new FailingOnceProtocol();
        var agent = new DiscoveryAgent<FailingOnceProtocol>();
        agent.Start(IPAddress.Loopback, new[] { 50505 }, new[] { "127.0.0.1" }, 7070, protocol);
        try
        {
            using var device = new UdpClient();
            // The first reply makes HandleReply throw; the delay lets it be handled before the
            // second one is sent.
            await device.SendAsync(CompactReply(), new IPEndPoint(IPAddress.Loopback, 7070));
            await Task.Delay(200);
            await device.SendAsync(CompactReply(), new IPEndPoint(IPAddress.Loopback, 7070));
            await Task.Delay(200);
        }
        finally
        {
            agent.Stop();
        }
        // Two calls show that the receive loop outlived the exception from the first.
        Assert.Equal(2, protocol.Handled);
    }

    /// <summary>
    /// A caller's protocol whose first reply handling throws.
    /// </summary>
    class FailingOnceProtocol : IDiscoveryProtocol
    {
        public int Handled;
        public string ProtocolName => "failing once";
        public string RequestMessage => "RTAD\u0001";
        public event EventHandler<DiscoveryResponseEventArgs>? ResponseReceived;
        /// <summary>
        /// Accepts compact replies, so the CompactReply datagrams sent in the test reach
        /// HandleReply.
        /// </summary>
        public bool Matches(byte[] buffer) => RTCCompactDiscoveryResponse.IsValid(buffer);

        public void HandleReply(byte[] buffer, IPEndPoint fromEndPoint)
        {
            // Handled counts every call, including the one that throws.
            if (++Handled == 1)
            {
                throw new InvalidOperationException("first reply fails");
            }
            ResponseReceived?.Invoke(this, new DiscoveryResponseEventArgs(RTCCompactDiscoveryResponse.Parse(buffer, fromEndPoint)));
        }
    }

    /// <summary>
    /// A compact reply from 10.1.2.3 with the stand-in's MAC and product name "V1400".
    /// </summary>
    static byte[] CompactReply()
    {
        // Offsets: header at 0x00, six MAC bytes at 0x08, IPv4 at 0x0E, ASCII product name at
        // 0x80, and zeros elsewhere. 0xE2 is 226 bytes, the same size CradleStandIn.BuildReply
        // uses.
        byte[] reply = new byte[0xE2];
        new RTCCompactDiscoveryResponse().Header.CopyTo(reply, 0x00);
        StandInMac.GetAddressBytes().CopyTo(reply, 0x08);
        new byte[] { 10, 1, 2, 3 }.CopyTo(reply, 0x0E);
        Encoding.ASCII.GetBytes("V1400").CopyTo(reply, 0x80);
        return reply;
    }

    [Fact]
    public void CompactReplyParsesAndRequestsAreNotReplies()
    {
        byte[] reply = CompactReply();

        // Given no endpoint, Parse takes the address from bytes 0x0E to 0x11, here 10.1.2.3.
        var parsed = RTCCompactDiscoveryResponse.Parse(reply);
        Assert.Equal("10.1.2.3", parsed.IPV4AddressStr);
        Assert.Equal(StandInMac, parsed.Mac);
        Assert.Equal("V1400", parsed.ProductName);

        byte[] request = new RTCCompactDiscoveryRequest().ToByteArray();
        Assert.True(RTCCompactDiscoveryRequest.IsValid(request));
        // The same request passes the request check yet fails Matches, which the stray request in
        // the first test relies on.
        Assert.False(new RTCCompactDiscoveryProtocol().Matches(request));
        // Cut to 0x40 (64) bytes, short of the 0xE2 layout; Assert.Throws requires exactly
        // Exception, not a subclass.
        Assert.Throws<Exception>(() => RTCCompactDiscoveryResponse.Parse(reply.Take(0x40).ToArray()));
    }

    [Fact]
    public void ProReplyRoundTripsAndRequestIsChecked()
    {
        var sent = new RTCProDiscoveryResponse
        {
            Mac = "AA:BB:CC:DD:EE:FF",
            Mac1 = "01:02:03:04:05:06",
            PartNumber = "PN-1",
            ProductName = "Pro",
            FromEndPoint = new IPEndPoint(IPAddress.Parse("10.0.0.5"), 50505)
        };
        byte[] bytes = sent.ToByteArray();

        var received = RTCProDiscoveryResponse.Parse(bytes, sent.FromEndPoint);
        Assert.Equal("AA:BB:CC:DD:EE:FF", received.Mac);
        Assert.Equal("01:02:03:04:05:06", received.Mac1);
        Assert.Equal("PN-1", received.PartNumber);
        Assert.Equal("Pro", received.ProductName);
        // Offset 14 is 0x0E, where ToByteArray writes the FromEndPoint address 10.0.0.5.
        Assert.Equal(new byte[] { 10, 0, 0, 5 }, bytes.Skip(14).Take(4));

        Assert.True(RTCProDiscoveryRequest.IsValid(new RTCProDiscoveryRequest().ToByteArray()));
        // Neither of these short strings is a valid Pro request.
        Assert.False(RTCProDiscoveryRequest.IsValid(Encoding.ASCII.GetBytes("RTAD")));
        Assert.False(RTCProDiscoveryRequest.IsValid(Encoding.ASCII.GetBytes("RTC")));
    }

    [Fact]
    public void DemoReplyRoundTripsAndMalformedIsRejected()
    {
        var protocol = new RTCDemoDiscoveryProtocol();
        var sent = new DemoDiscoveryResponse { IPV4AddressStr = "10.0.0.7", ServerName = "server", Capabilities = "identify" };
        protocol.HandleReply(sent.ToByteArray(), new IPEndPoint(IPAddress.Parse("10.0.0.7"), 50505));
        protocol.HandleReply(Encoding.UTF8.GetBytes("demo\nip=10.0.0.8\nname=other"), new IPEndPoint(IPAddress.Parse("10.0.0.8"), 50505));

        var received = Assert.Single(protocol.Replies);
        Assert.Equal("10.0.0.7", received.IPV4AddressStr);
        Assert.Equal("server", received.ServerName);
        Assert.Equal("identify", received.Capabilities);
        // Unlike the compact protocol, the demo protocol's Matches accepts its own request
        // message.
        Assert.True(protocol.Matches(Encoding.ASCII.GetBytes(protocol.RequestMessage)));
    }

    [Fact]
    public void DiscoveryProtocolMatchesHeaderAndKeepsRepliesFromTheirOwnAddress()
    {
        var protocol = new DiscoveryProtocol("RTAD", 1000, 50505, 7070);
        var raised = new List<object>();
        protocol.ResponseReceived += (s, e) => raised.Add(e.Response);
        var mac = PhysicalAddress.Parse("02:00:00:00:00:01");
        // The second argument, 1, comes back as Interface; the reply claims the address 10.0.0.9.
        var sent = new DiscoveryResponse("RTAD", 1, mac, IPAddress.Parse("10.0.0.9"));
        byte[] reply = sent.ToByteArray();

        Assert.Equal(1, sent.Interface);
        // 226 is 0xE2, the same length as the compact layout.
        Assert.Equal(226, reply.Length);
        Assert.True(protocol.Matches(reply));
        Assert.False(protocol.Matches(Encoding.ASCII.GetBytes(protocol.RequestMessage)));
        Assert.False(protocol.Matches(Encoding.ASCII.GetBytes("RTCP0000")));

        protocol.HandleReply(reply, new IPEndPoint(IPAddress.Parse("10.0.0.10"), 50505));
        Assert.Empty(protocol.Replies);
        Assert.Empty(raised);

        protocol.HandleReply(reply, new IPEndPoint(IPAddress.Parse("10.0.0.9"), 50505));
        var kept = Assert.Single(protocol.Replies);
        // Same instance: the stored reply is the one handed to ResponseReceived.
        Assert.Same(kept, Assert.Single(raised));
        Assert.Equal("10.0.0.9", kept.IPV4AddressStr);
        Assert.Equal(mac, kept.MACAddress);
    }
}
