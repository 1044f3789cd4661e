using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json.Serialization;

namespace ObroTro.Discovery;

/// <summary>
/// Holds one reply as a list of byte arrays, one per ResponseByteMap entry, in wire order. List
/// positions are the ResponseFields values.
/// </summary>
public class DiscoveryResponse : IDiscoveryResponse
{
    /// <summary>
    ///     C# representation of BITE3 UDP Packet sent in response to a RTAD request.
    /// </summary>
    public DiscoveryResponse()
    {
        // Every field is pre-allocated at its mapped width and zero-filled. This lets getters work
        // on an unparsed object, and lets Parse write fields by index.
        m_responseBuffer.Clear();
        for (int i = 0; i < ResponseByteMap.Length; i++)
        {
            m_responseBuffer.Add(new byte[ResponseByteMap[i].Item2]);
        }
        RequiredHeader = "RTAD";
    }

    /// <summary>
    ///     C# representation of BITE3 UDP Packet sent in response to a RTAD request.
    /// </summary>
    public DiscoveryResponse(string _header, byte _interface, PhysicalAddress _mac, IPAddress _ip) : this()
    {
        RequiredHeader = _header;

        // The header, MAC and IPV4 are stored at their own encoded length, not at the mapped width;
        // the interface at its two bytes.
        m_responseBuffer[(int)ResponseFields.HEADER] = System.Text.Encoding.UTF8.GetBytes(_header);
        m_responseBuffer[(int)ResponseFields.MAC] = _mac.GetAddressBytes();
        m_responseBuffer[(int)ResponseFields.IPV4] = _ip.GetAddressBytes();
        m_responseBuffer[(int)ResponseFields.INTERFACE] = BitConverter.GetBytes((ushort)_interface);
    }

    /// <remarks>
    /// All of the data inside here is formatted as bytes. You will need
    /// to convert it to ACSII to make sense of it.
    /// </remarks>
    [JsonIgnore]
    protected List<byte[]> m_responseBuffer = [];

    /// <summary>
    ///     Maps the 4 Byte Header from the RTAD response.
    /// </summary>
    protected string RequiredHeader // 4 Bytes
    {
        get
        {
            if (m_responseBuffer.Count < 0)
            {
                throw new Exception("Error: Data Unavailable.");
            }
            // At most the mapped width (4 bytes) is decoded, so a longer stored header is cut
            // short.
            return System.Text.Encoding.UTF8.GetString(
                m_responseBuffer[(int)ResponseFields.HEADER],
                0,
                Math.Min(
                    ResponseByteMap[(int)ResponseFields.HEADER].Item2,
                    m_responseBuffer[(int)ResponseFields.HEADER].Length
                )
            );
        }
        set
        {
            if (!(m_responseBuffer.Count > 0))
            {
                throw new Exception("Error: Data Not Allocated.");
            }
            // Stored exactly as encoded, with no padding or truncation to the 4-byte field.
            m_responseBuffer[(int)ResponseFields.HEADER] = System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    ///     A numeric code for the type of data in the packet
    ///     1: Discovery Response
    /// </summary>
    public ushort ResponseCode // 1 byte
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.RESPONSE_CODE))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return m_responseBuffer[(int)ResponseFields.RESPONSE_CODE][0];
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.RESPONSE_CODE))
            {
                throw new Exception("Error: Data Unavailable. Data must be allocated with DiscoveryResponse.HandleReply()");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.RESPONSE_CODE] = BitConverter.GetBytes(value);
            }
        }
    }

    /// <summary>
    ///     Size of the complete packet in bytes
    /// </summary>
    public ushort MessageLength // 2 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MESSAGE_LENGTH))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                // BitConverter uses the machine's byte order, so the value depends on host
                // endianness.
                return BitConverter.ToUInt16(m_responseBuffer[(int)ResponseFields.MESSAGE_LENGTH], 0);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MESSAGE_LENGTH))
            {
                throw new Exception("Error: Data Unavailable. Data must be allocated with DiscoveryResponse.HandleReply()");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.MESSAGE_LENGTH] = BitConverter.GetBytes(value);
            }
        }
    }

    /// <summary>
    ///     The MAC addres of the base unit device
    /// </summary>
    public PhysicalAddress MACAddress // 6 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return new PhysicalAddress(m_responseBuffer[(int)ResponseFields.MAC]);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC))
            {
                throw new Exception("Error: Data Unavailable. Data must be allocated with DiscoveryResponse.HandleReply()");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.MAC] = value.GetAddressBytes();
            }
        }
    }

    /// <summary>
    ///     The Base IP address of the module
    /// </summary>
    public IPAddress IPV4 // 4 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.IPV4))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return new IPAddress(m_responseBuffer[(int)ResponseFields.IPV4]);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.IPV4))
            {
                throw new Exception("Error: Data Not Allocated.");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.IPV4] = value.GetAddressBytes();
            }
        }
    }

    /// <summary>
    ///    IPV6 equivalent of the IP V4 address
    /// </summary>
    public IPAddress IPV6 // 16 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.IPV6))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return new IPAddress(m_responseBuffer[(int)ResponseFields.IPV6]);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.IPV6))
            {
                throw new Exception("Error: Data Not Allocated.");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.IPV6] = value.GetAddressBytes();
            }
        }
    }

    /// <summary>
    ///     Interface of the BITE3 device that was used to send the message.
    /// 
    ///     This does not correlate to what port the message came in on after
    ///     the message is sent back to the master ultimately to the User PC
    /// </summary>
    public ushort Interface // 2 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.INTERFACE))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return BitConverter.ToUInt16(m_responseBuffer[(int)ResponseFields.INTERFACE]);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.INTERFACE))
            {
                throw new Exception("Error: Data Not Allocated.");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.INTERFACE] = BitConverter.GetBytes(value);
            }
        }
    }

    /// <summary>
    ///     From RTAD Protocol:
    /// 
    ///     "a list of all MAC addresses available in the device regardless of whether a device is detected as present on the network.
    ///     This field should contain all 0's if there are no additional MAC addresses.
    ///     The first value will contain the same MAC address as is in the MAC Address field. "
    /// </summary>
    public PhysicalAddress Mac1 // MAC 1 6 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC_1))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return new PhysicalAddress(m_responseBuffer[(int)ResponseFields.MAC_1]);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC_1))
            {
                throw new Exception("Error: Data Not Allocated.");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.MAC_1] = value.GetAddressBytes();
            }
        }
    }

    /// <summary>
    ///     Documentation is the same as for MAC1 above
    /// </summary>
    public PhysicalAddress Mac2 // MAC 2 6 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC_2))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return new PhysicalAddress(m_responseBuffer[(int)ResponseFields.MAC_2]);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC_2))
            {
                throw new Exception("Error: Data Not Allocated.");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.MAC_2] = value.GetAddressBytes();
            }
        }
    }

    /// <summary>
    ///     Documentation is the same as for MAC1 above
    /// </summary>
    public PhysicalAddress Mac3 // MAC 3 6 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC_3))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return new PhysicalAddress(m_responseBuffer[(int)ResponseFields.MAC_3]);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC_3))
            {
                throw new Exception("Error: Data Not Allocated.");
            }
            else
            {
                m_responseBuffer[(int)ResponseFields.MAC_3] = value.GetAddressBytes();
            }
        }
    }

    /// <summary>
    ///     Documentation is the same as for MAC1 above
    /// </summary>
    public PhysicalAddress Mac4 // MAC 4 6 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC_4))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            else
            {
                return new PhysicalAddress(m_responseBuffer[(int)ResponseFields.MAC_4]);
            }
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.MAC_4))
                throw new Exception("Error: Data Not Allocated.");

            m_responseBuffer[(int)ResponseFields.MAC_4] = value.GetAddressBytes();
        }
    }

    /// <summary>
    ///     The Part number of the module
    /// </summary>
    public string PartNumber // 20 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.PART_NUMBER))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            // Decoding is limited to the mapped width. Zero bytes that pad a fixed-width field
            // stay in the returned string as '\0' characters.
            return System.Text.Encoding.UTF8.GetString(
                m_responseBuffer[(int)ResponseFields.PART_NUMBER],
                0,
                Math.Min(
                    ResponseByteMap[(int)ResponseFields.PART_NUMBER].Item2,
                    m_responseBuffer[(int)ResponseFields.PART_NUMBER].Length
                )
            );
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.PART_NUMBER))
            {
                throw new Exception("Error: Data Not Allocated.");
            }
            m_responseBuffer[(int)ResponseFields.PART_NUMBER] = System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    ///     The firmware version of the module
    /// </summary>
    public string FirmwareVersion // 10 bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.FIRMWARE_VERSION))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            return System.Text.Encoding.UTF8.GetString(
                m_responseBuffer[(int)ResponseFields.FIRMWARE_VERSION],
                0,
                Math.Min(
                    ResponseByteMap[(int)ResponseFields.FIRMWARE_VERSION].Item2,
                    m_responseBuffer[(int)ResponseFields.FIRMWARE_VERSION].Length
                )
            );
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.FIRMWARE_VERSION))
            {
                throw new Exception("Error: Data Not Allocated.");
            }

            m_responseBuffer[(int)ResponseFields.FIRMWARE_VERSION] = System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    ///     If the module is an RTB module, this is the base model number
    /// </summary>
    public string ProductFamilyName // 32 Bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.PRODUCT_FAMILY_NAME))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            return System.Text.Encoding.UTF8.GetString(
                m_responseBuffer[(int)ResponseFields.PRODUCT_FAMILY_NAME],
                0,
                Math.Min(
                    ResponseByteMap[(int)ResponseFields.PRODUCT_FAMILY_NAME].Item2,
                    m_responseBuffer[(int)ResponseFields.PRODUCT_FAMILY_NAME].Length
                )
            );
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.PRODUCT_FAMILY_NAME))
            {
                throw new Exception("Error: Data Not Allocated.");
            }

            m_responseBuffer[(int)ResponseFields.PRODUCT_FAMILY_NAME] = System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    ///     The actual model number of the module
    /// </summary>
    public string ProductName // 32 Bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.PRODUCT_NAME))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            return System.Text.Encoding.UTF8.GetString(
                m_responseBuffer[(int)ResponseFields.PRODUCT_NAME],
                0,
                Math.Min(
                    ResponseByteMap[(int)ResponseFields.PRODUCT_NAME].Item2,
                    m_responseBuffer[(int)ResponseFields.PRODUCT_NAME].Length
                )
            );
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.PRODUCT_NAME))
            {
                throw new Exception("Error: Data Not Allocated.");
            }

            m_responseBuffer[(int)ResponseFields.PRODUCT_NAME] = System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    ///     The serial number of the module
    /// </summary>
    public string DeviceSerialNumber // 10 Bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.DEVICE_SERIAL_NUMBER))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            return System.Text.Encoding.UTF8.GetString(
                m_responseBuffer[(int)ResponseFields.DEVICE_SERIAL_NUMBER],
                0,
                Math.Min(
                    ResponseByteMap[(int)ResponseFields.DEVICE_SERIAL_NUMBER].Item2,
                    m_responseBuffer[(int)ResponseFields.DEVICE_SERIAL_NUMBER].Length
                )
            );
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.DEVICE_SERIAL_NUMBER))
                throw new Exception("Error: Data Not Allocated.");
            m_responseBuffer[(int)ResponseFields.DEVICE_SERIAL_NUMBER] = System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    ///     The location of the module
    /// </summary>
    public string DeviceLocation // 32 Bytes
    {
        get
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.DEVICE_LOCATION))
            {
                throw new Exception("Error: Data Unavailable.");
            }
            return System.Text.Encoding.UTF8.GetString(
                m_responseBuffer[(int)ResponseFields.DEVICE_LOCATION],
                0,
                Math.Min(
                    ResponseByteMap[(int)ResponseFields.DEVICE_LOCATION].Item2,
                    m_responseBuffer[(int)ResponseFields.DEVICE_LOCATION].Length
                )
            );
        }
        set
        {
            if (!(m_responseBuffer.Count > (int)ResponseFields.DEVICE_LOCATION))
            {
                throw new Exception("Error: Data Not Allocated.");
            }

            m_responseBuffer[(int)ResponseFields.DEVICE_LOCATION] = System.Text.Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    /// Convert the byte formatted IPV4 to a string
    /// </summary>
    [JsonIgnore]
    public string IPV4AddressStr
    {
        // Newlines become spaces so the values stay on one line in ToString output.
        get => IPV4.ToString().Replace('\n', ' ');
        set => IPV4 = IPAddress.Parse(value);
    }

    /// <summary>
    ///     Converts the part number field from its byte form to a string
    /// </summary>
    [JsonIgnore]
    public string PartNumberStr
    {
        get => PartNumber.Replace('\n', ' ');
    }

    /// <summary>
    ///     Converts the FirmwareVersion Field from its byte form into a string
    /// </summary>
    [JsonIgnore]
    public string FirmwareVersionStr
    {
        get => FirmwareVersion.Replace('\n', ' ');
    }

    /// <summary>
    ///     Converts the MAC Address field from its byte form into a string
    /// </summary>
    [JsonIgnore]
    public string MacAddressStr
    {
        get => MACAddress.ToString().Replace('\n', ' ');
    }

    /// <summary>
    ///     Populates the initial object fields from a byte array
    /// </summary>
    public static DiscoveryResponse? Parse(byte[] message, IPEndPoint? fromEndPoint = null, string header = "RTAD")
    {
        // The header must be set before IsValid runs, because validation compares against
        // RequiredHeader.
        DiscoveryResponse discoveryResponse = new()
        {
            RequiredHeader = header
        };

        if (!discoveryResponse.IsValid(message)) return null;
        // An RTCP reply shorter than the full 226-byte map keeps its zero-filled fields. Only the
        // address is taken from the sender, so HandleReply's address check passes.
        if (message.Length < GetResponseMapSize() && header == "RTCP")
        {
            if (fromEndPoint is not null) discoveryResponse.IPV4 = fromEndPoint.Address;
            return discoveryResponse;
        }

        try
        {
            // Running offset through the map. For example, IPV4 starts at 4+1+1+2+6 = 14, and the
            // last field ends at 226, well within ushort range.
            ushort offset = 0;
            for (int i = 0; i < ResponseByteMap.Length; i++)
            {
                (string fieldName, ushort byteSize) = ResponseByteMap[i];
                // The field is replaced with a fresh zeroed array before copying. A copy that
                // fails leaves this field and all later fields zeroed.
                discoveryResponse.m_responseBuffer[i] = new byte[byteSize];
                Console.WriteLine("Parsing {0} of length {1} bytes", fieldName, byteSize);
                Array.ConstrainedCopy(
                    message,
                    offset,
                    discoveryResponse.m_responseBuffer[i],
                    0,
                    byteSize
                );
                offset += byteSize;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            // On a truncated message, the fields copied so far are kept and the sender address
            // fills IPV4. This stops the zeroed IPV4 from failing the address check in
            // HandleReply.
            if (fromEndPoint is not null) discoveryResponse.IPV4 = fromEndPoint.Address;
            return discoveryResponse;
        }

        return discoveryResponse;
    }

    /// <summary>
    ///     Flattens the DiscoveryResponseObject to a UDP Packet format byte[]
    /// </summary>
    public byte[] ToByteArray()
    {
        // A failure is logged and thrown, so no partial or empty array goes out as a packet.
        byte[] returnBuffer = [];
        try
        {

            // Calculate the size of output buffer.
            int currentOffset = 0;
            int currentBufferSize = GetResponseMapSize();
            returnBuffer = new byte[currentBufferSize];

            for (int i = 0; i < m_responseBuffer.Count; i++)
            {
                // The offset advances by the mapped width, not the stored length. A shorter stored
                // value leaves zero padding, and a longer one runs into the next field or throws.
                Buffer.BlockCopy(m_responseBuffer[i], 0, returnBuffer, currentOffset, m_responseBuffer[i].Length);
                currentOffset += ResponseByteMap[i].Item2;
            }

        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            throw;
        }

        return returnBuffer;
    }

    /// <summary>  
    /// Gets the byte[] representing a response field as listed in 'Receiving Messages'.
    /// </summary>
    public byte[]? GetBytes(ResponseFields responseField)
    {
        // Returns null for an undefined enum value or an unallocated buffer. Otherwise the stored
        // array itself is returned, not a copy.
        return !Enum.IsDefined(responseField) || m_responseBuffer.Count == 0
            ? null
            : m_responseBuffer[(int)responseField];
    }

    public bool IsValid(byte[] message)
    {
        // Raw bytes are compared with header characters, which agree only for ASCII headers.
        // Messages shorter than four bytes are invalid.
        return !(message.Length < 4 || RequiredHeader.Length < 4 ||
                   message[0] != RequiredHeader[0] ||
                   message[1] != RequiredHeader[1] ||
                   message[2] != RequiredHeader[2] ||
                   message[3] != RequiredHeader[3]);
    }

    public override string ToString()
    {
        return string.Format(
            "PartNumber: '{0}', IP: '{1}', MAC: '{2}', Version: '{3}' ",
            PartNumberStr,
            IPV4AddressStr,
            MacAddressStr,
            FirmwareVersionStr
        );
    }

    /// <summary>
    ///     Sums the total buffer map size from the Response Mapping
    /// </summary>
    private static int GetResponseMapSize()
    {
        // Sum of all mapped widths: 226 bytes for the current map.
        int responseMapSize = 0;
        foreach (var resp in ResponseByteMap)
        {
            responseMapSize += resp.Item2;
        }
        return responseMapSize;
    }

    /// <summary>
    ///     Represents the fields of the RTAD response
    /// </summary>
    public enum ResponseFields
    {
        /// <summary>
        /// The order must match ResponseByteMap and the constructor's allocation loop, because
        /// these values index m_responseBuffer.
        /// </summary>
        HEADER,
        RESPONSE_CODE,
        PADDING_BLOCK_1,
        MESSAGE_LENGTH,
        MAC,
        IPV4,
        IPV6,
        INTERFACE,
        MAC_1,
        MAC_2,
        MAC_3,
        MAC_4,
        PART_NUMBER,
        FIRMWARE_VERSION,
        PRODUCT_FAMILY_NAME,
        PRODUCT_NAME,
        DEVICE_SERIAL_NUMBER,
        DEVICE_LOCATION,
        PADDING_BLOCK_2,
    }

    /// <summary>
    ///     Used to set up a data buffer appropriately to represent the response message
    /// </summary>
    public static readonly Tuple<string, ushort>[] ResponseByteMap = [
        new ("header", 4), // 4 bytes
        new ("responseCode", 1), // 1 byte
        new ("padding1", 1), // 1 byte
        new ("messageLength", 2), // 2 bytes
        new ("mac", 6), // 6 bytes
        new ("ipv4", 4), // 4 bytes
        new ("ipv6", 16), // 16 bytes
        new ("interface", 2), // 2 bytes
        new ("mac1", 6), // MAC 1 6 bytes
        new ("mac2", 6), // MAC 2 6 bytes
        new ("mac3", 6), // MAC 3 6 bytes
        new ("mac4", 6), // MAC 4 6 bytes
        new ("partNumber", 20), // 20 bytes
        new ("firmwareVersion", 10), // 10 bytes
        new ("productFamilyName", 32), // 32 Bytes
        new ("productName", 32), // 32 Bytes
        new ("deviceSerialNumber", 10), // 10 Bytes
        new ("deviceLocation", 32), // 32 Bytes
        new ("padding2", 30) // 30 bytes
    ];
}
