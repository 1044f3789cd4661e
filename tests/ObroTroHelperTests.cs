/*
 * Checks the address, netmask and byte-order helpers with fixed inputs whose results can be worked
 * by hand. It also checks NetInfoHelper's adapter listing on the machine running the tests.
 */
using ObroTro;
using ObroTro.NetInfo;
using System.Net.NetworkInformation;

public class ObroTroHelperTests
{
    [Fact]
    public void IpAddressParsesAndComparesByValue()
    {
        var ip = new IpAddress("192.168.1.20");
        Assert.Equal(new byte[] { 192, 168, 1, 20 }, ip.ToBytes());
        Assert.Equal("192.168.1.20", ip.ToString());
        // A host name is resolved; localhost gives the IPv4 loopback address.
        Assert.Equal("127.0.0.1", new IpAddress("localhost").ToString());

        Assert.True(((object)ip).Equals(new IpAddress(new byte[] { 192, 168, 1, 20 })));
        // Distinct relies on Equals and GetHashCode agreeing, so two equal addresses collapse to
        // one.
        Assert.Single(new[] { ip, new IpAddress("192.168.1.20") }.Distinct());
        Assert.NotEqual(ip, new IpAddress("192.168.1.21"));

        // Three octets, whether as text or as bytes, throw exactly Exception.
        Assert.Throws<Exception>(() => new IpAddress("192.168.1"));
        Assert.Throws<Exception>(() => new IpAddress(new byte[3]));
    }

    [Fact]
    public void IPAddressHelperConvertsPrefixesMasksAndBroadcasts()
    {
        Assert.Equal("255.255.255.0", IPAddressHelper.GetNetmaskFromCidrPrefix(24).ToString());
        // Prefixes 0 and 32 are the ends of the range; 33 and -1 are rejected below.
        Assert.Equal("0.0.0.0", IPAddressHelper.GetNetmaskFromCidrPrefix(0).ToString());
        Assert.Equal("255.255.255.255", IPAddressHelper.GetNetmaskFromCidrPrefix(32).ToString());
        Assert.Equal(24, IPAddressHelper.GetCidrPrefix(new IpAddress("255.255.255.0")));
        Assert.Equal(0, IPAddressHelper.GetCidrPrefix(new IpAddress("0.0.0.0")));
        Assert.Equal(32, IPAddressHelper.GetCidrPrefix(new IpAddress("255.255.255.255")));
        Assert.Throws<ArgumentOutOfRangeException>(() => IPAddressHelper.GetNetmaskFromCidrPrefix(33));
        Assert.Throws<ArgumentOutOfRangeException>(() => IPAddressHelper.GetNetmaskFromCidrPrefix(-1));

        Assert.Equal("192.168.1.255", IPAddressHelper.GetBroadcastAddress("192.168.1.20", "255.255.255.0"));
        Assert.Equal("127.255.255.255", IPAddressHelper.GetBroadcastAddress("127.0.0.1", "255.0.0.0"));
        Assert.Equal("", IPAddressHelper.GetLocalIPv4(NetworkInterfaceType.Loopback));
    }

    [Fact]
    public void NetMessageHelperReadsAndWritesBigEndian()
    {
        byte[] buffer = { 0xFF, 0x01, 0x02, 0x03, 0x04 };
        // Big-endian: bytes 0x01, 0x02 read from offset 1 give 0x0102 = 258; from offset 0, with
        // 0xFF first, they give 0xFF01.
        Assert.Equal(258, NetMessageHelper.GetInt16FromBytes(buffer, 1));
        Assert.Equal(0xFF01, NetMessageHelper.GetUInt16FromBytes(buffer, 0));
        Assert.Equal(0x01020304, NetMessageHelper.GetInt32FromBytes(buffer, 1));
        Assert.Equal(0xFF010203u, NetMessageHelper.GetUInt32FromBytes(buffer, 0));

        // -2 as a 16-bit two's complement value is 0xFFFE, written high byte first.
        Assert.Equal(new byte[] { 0xFF, 0xFE }, NetMessageHelper.GetBytes((short)-2));
        Assert.Equal(new byte[] { 0x01, 0x02 }, NetMessageHelper.GetBytes((ushort)258));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, NetMessageHelper.GetBytes(0x01020304));
        Assert.Equal(new byte[] { 0xFF, 1, 2, 3 }, NetMessageHelper.GetBytes(0xFF010203u));

        // Short text is padded with zeros up to the length; longer text is cut to it.
        Assert.Equal(new byte[] { 0x61, 0x62, 0x63, 0, 0 }, NetMessageHelper.PaddedASCIIByteArray("abc", 5));
        Assert.Equal(new byte[] { 0x61, 0x62 }, NetMessageHelper.PaddedASCIIByteArray("abc", 2));
        Assert.Equal(new byte[] { 2, 3 }, NetMessageHelper.ByteArraySubset(buffer, 2, 2));
        // Offset 4 plus 2 bytes runs past the 5-byte buffer.
        Assert.Throws<ArgumentException>(() => NetMessageHelper.ByteArraySubset(buffer, 4, 2));
    }

    [Fact]
    public void NetInfoHelperListsNoLoopbackAdapter()
    {
        var interfaces = NetInfoHelper.GetNetworkInterfaces();
        // Loopback is missing both as an adapter type and as any 127.x address, so loopback
        // discovery needs a hand-built NetInterfaceInfo.
        Assert.DoesNotContain(interfaces, i => i.InterfaceType == nameof(NetworkInterfaceType.Loopback));
        Assert.DoesNotContain(interfaces.SelectMany(i => i.IPs), ip => ip.IPV4Address.StartsWith("127."));
    }
}
