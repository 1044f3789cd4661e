/*
 * Decodes a discovery reply with a fixed byte layout into display fields. IsValid checks only the
 * six header bytes, and Parse then reads each field at a fixed offset. A valid header with a body
 * shorter than 226 bytes therefore still fails inside Parse and is rethrown as a plain Exception.
 * Text fields are read as ASCII with trailing NULs removed.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace ObroTro.Discovery.PrinoTecCompact;

//This was reconstructed based on packet capture
//This parses just the pieces we need to display to the user
public class RTCCompactDiscoveryResponse : IDiscoveryResponse
{
    public byte[] Header { get; } = { 0x52, 0x54, 0x41, 0x44, 0x81, 0x00 };
    public IPEndPoint FromEndPoint { get; set; }
    public ushort DataLength { get; set; }
    public PhysicalAddress Mac { get; set; }
    public IPAddress IPV4Address { get; set; }
    [JsonIgnore]
    public IPAddress IPV6Address { get; set; }
    public ushort Interface { get; set; }
    public PhysicalAddress Mac1 { get; set; }
    public PhysicalAddress Mac2 { get; set; }
    public PhysicalAddress Mac3 { get; set; }
    public PhysicalAddress Mac4 { get; set; }
    public string ManufacturerId { get; set; }
    public string ProductId { get; set; }
    public string FirmwareVersion { get; set; }
    public string ProductFamilyName { get; set; }
    public string ProductName { get; set; }
    public PhysicalAddress SerialNumber { get; set; }
    public string DeviceLocation { get; set; }
    [JsonIgnore]
    public string NRFversion { get; set; }
    /// <summary>
    /// Replaced by Parse with the eight bytes at 0xDA; this default holds only for instances built
    /// directly.
    /// </summary>
    public byte[] ReservedPadding { get; set; } = new byte[8];
    [JsonIgnore]
    public string IPV4AddressStr { get => IPV4Address?.ToString() ?? m_IPV4AddressStr; set => m_IPV4AddressStr = value; }

    private string m_IPV4AddressStr;

    public static RTCCompactDiscoveryResponse Parse(byte[] message, IPEndPoint fromEndPoint = null)
    {
        try
        {
            if (!IsValid(message))
            {
                throw new Exception("Invalid message header on RTCCompactDiscoveryResponse");
            }

            // Fields follow each other without gaps. The length is at 0x06, a MAC at 0x08, IPv4 at
            // 0x0E, IPv6 at 0x12 and the interface at 0x22. Four MACs start at 0x24, then strings
            // of 10, 10, 16, 32 and 32 bytes start at 0x3C. The serial is at 0xA0, the location at
            // 0xAA and a 16-byte string at 0xCA, with padding ending at 0xE2, which is 226 bytes.
            // DataLength is read but not used to bound these reads.
            return new RTCCompactDiscoveryResponse
            {
                FromEndPoint = fromEndPoint,
                DataLength = NetMessageHelper.GetUInt16FromBytes(message, 0x06),
                Mac = new PhysicalAddress(NetMessageHelper.ByteArraySubset(message, 0x08, 0x06)),
                IPV4Address = new IPAddress(NetMessageHelper.ByteArraySubset(message, 0x0E, 0x04)),
                IPV6Address = new IPAddress(NetMessageHelper.ByteArraySubset(message, 0x12, 0x10)),
                Interface = NetMessageHelper.GetUInt16FromBytes(message, 0x22),
                Mac1 = new PhysicalAddress(NetMessageHelper.ByteArraySubset(message, 0x24, 0x06)),
                Mac2 = new PhysicalAddress(NetMessageHelper.ByteArraySubset(message, 0x2A, 0x06)),
                Mac3 = new PhysicalAddress(NetMessageHelper.ByteArraySubset(message, 0x30, 0x06)),
                Mac4 = new PhysicalAddress(NetMessageHelper.ByteArraySubset(message, 0x36, 0x06)),
                ManufacturerId = Encoding.ASCII.GetString(message, 0x3C, 0x0A).TrimEnd('\0'),
                ProductId = Encoding.ASCII.GetString(message, 0x46, 0x0A).TrimEnd('\0'),
                FirmwareVersion = Encoding.ASCII.GetString(message, 0x50, 16).TrimEnd('\0'),
                ProductFamilyName = Encoding.ASCII.GetString(message, 0x60, 32).TrimEnd('\0'),
                ProductName = Encoding.ASCII.GetString(message, 0x80, 32).TrimEnd('\0'),
                SerialNumber = new PhysicalAddress(NetMessageHelper.ByteArraySubset(message, 0xA0, 0x0A)),
                DeviceLocation = Encoding.ASCII.GetString(message, 0xAA, 32).TrimEnd('\0'),
                NRFversion = Encoding.ASCII.GetString(message, 0xCA, 16).TrimEnd('\0'),
                ReservedPadding = NetMessageHelper.ByteArraySubset(message, 0xDA, 0x08)
            };
        }
        catch(Exception eX)
        {
            // Only the original message text is kept; the caught exception is not attached as the
            // inner exception.
            throw new Exception("Unable to parse message to RTCCompactDiscoveryResponse: " + eX.Message);
        }
    }

    public static bool IsValid(byte[] message)
    {
        if (message.Length < 6 || message[0] != 0x52 || message[1] != 0x54 || message[2] != 0x41 || message[3] != 0x44 || message[4] != 0x81 || message[5] != 0x00)
        {
            return false;
        }
        return true;
    }
}
