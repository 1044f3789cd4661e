/*
 * Represents one device's discovery reply in a fixed-layout binary form, converting between a
 * 220-byte buffer and string properties. Parse checks the four-byte header with IsValid, slices
 * the MAC, identity and location fields out of set offsets, and stores them as colon-separated hex
 * or NUL-trimmed UTF-8 text. ToByteArray goes the other way, packing the header, protocol and port
 * bytes, the MACs, the sender's IPv4 address and the text fields into those same offsets. The
 * read-only *Str properties derive their values from the settable ones and from FromEndPoint,
 * which Parse fills from the UDP sender.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ObroTro.Discovery.PrinoTecPro
{
    public class RTCProDiscoveryResponse : IDiscoveryResponse
    {
		/// <summary>
		/// Derived from the packet's sender rather than from message content, and assigning to it
		/// throws. It is empty when FromEndPoint is null, and then TryParse fails in ToByteArray,
		/// leaving the IPv4 field all zero.
		/// </summary>
		public string IPV4AddressStr
		{
			set { throw new NotSupportedException(); }
			get { return FromEndPoint?.Address.ToString() ?? ""; }
		}
		/// <summary>
		/// Returns Mac upper-cased, or null when Mac is null; ToByteArray turns that null into an
		/// empty string and so into an all-zero MAC.
		/// </summary>
		public string MacAddressStr
		{
			set { throw new NotSupportedException(); }
			get { return Mac?.ToUpper(); }
		}
		/// <summary>
		/// A null PartNumber reads as empty; like the other *Str properties, assigning to it throws
		/// NotSupportedException.
		/// </summary>
		[JsonIgnore]
		public string PartNumberStr
		{
			set { throw new NotSupportedException(); }
			get { return PartNumber ?? ""; }
		}
		[JsonIgnore]
		public string FirmwareVersionStr
		{
			set { throw new NotSupportedException(); }
			get { return FirmwareVersion ?? ""; }
		}
		public string Name { get; set; }
        public string Mac { get; set; }
        public string Mac1 { get; set; }
        public string Mac2 { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Constant, so every instance reports Active whenever it was parsed.
        /// </summary>
        public string Status { get { return "Active"; } }
        public string PartNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string ProductFamilyName { get; set; }
        public string ProductName { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceLocation { get; set; }
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public byte[] Interface { get; set; } = Array.Empty<byte>();
        /// <summary>
        /// Set by Parse from the UDP sender and kept out of JSON, while IPV4AddressStr, which is
        /// derived from it, is serialized.
        /// </summary>
        [JsonIgnore]
        public System.Net.IPEndPoint FromEndPoint { get; set; }

        // Convert MAC address string to an array of 6 bytes
        private byte[] ConvertStringToMacBytes(string mac)
        {
            byte[] macBytes = new byte[6];
            // Keeps only letters and digits, so both "aa:bb:cc:dd:ee:ff" and "aa-bb-cc-dd-ee-ff"
            // become "aabbccddeeff". A null mac gives an empty string, because new string on a
            // null array returns empty.
            string cleanedStr = new string(mac?.Where(c => char.IsLetterOrDigit(c)).ToArray());

            // Any other length, such as an empty or 11-character string, leaves all six bytes zero
            // instead of failing.
            if (cleanedStr.Length == 12)
            {
                for (int i = 0; i < 6; i++)
                {
                    string byteString = cleanedStr.Substring(i * 2, 2);
                    // Each pair is read as hex, so "aabbccddeeff" gives 0xAA, 0xBB and so on up to
                    // 0xFF. A letter outside a-f, such as 'g', makes Convert.ToByte throw
                    // FormatException.
                    macBytes[i] = Convert.ToByte(byteString, 16);
                }
            }

            return macBytes;
        }

        // Convert the object into a byte array for transmission
        public byte[] ToByteArray()
        {
            // The offsets written below end at 195, so bytes 196-219 stay zero, as does any range
            // that nothing is copied into.
            byte[] buf = new byte[220]; // Buffer size based on parsing order

            byte[] headerBytes = Encoding.UTF8.GetBytes("RTCP"); // 4 bytes
            byte[] protocolVersion = new byte[]
            {
                        0x08, 0x0001, // 2 bytes
            };
            byte[] responsePort = new byte[]
            {
                        0x0D, 0x0C, // 2 bytes
            };
            // Built before the try block, so a FormatException from a non-hex MAC leaves
            // ToByteArray instead of being logged.
            byte[] macAddressBytes = // 6 bytes
                        ConvertStringToMacBytes(MacAddressStr ?? "");
            
            byte[] ipAddress = new byte[4]; // 4 bytes
            byte[] ipv6address = new byte[16]; // 16 bytes
            // IPV4AddressStr comes from FromEndPoint. An IPv6 sender yields 16 address bytes, of
            // which only the first four are copied at offset 14.
            if (System.Net.IPAddress.TryParse(IPV4AddressStr, out var ipaddr))
            {
                ipAddress = ipaddr?.GetAddressBytes() ?? new byte[4];
            }

            byte[] reserved = new byte[2];
            byte[] mac1Bytes = ConvertStringToMacBytes(               //  6 bytes
                            Mac1 ?? "");
            byte[] mac2Bytes = ConvertStringToMacBytes(               //  6 bytes
                            Mac2 ?? "");
            byte[] webServerPort = new byte[6];
            byte[] httpPort = new byte[6];
            byte[] partNumber = new byte[20];
            byte[] firmwareVersion = new byte[10];
            byte[] productFamilyName = new byte[32];
            byte[] productName = new byte[32];
            byte[] serialNumber = new byte[10];
            byte[] deviceLocation = new byte[32];
            try
            {
                // Each text field is UTF-8 encoded and cut to its slot length. Shorter text leaves
                // the rest of the slot zero, and multi-byte characters count as several bytes, so
                // ten "é" fill 20 bytes. A null PartNumber encodes as 20 spaces.
                byte[] tmp = Encoding.UTF8.GetBytes(PartNumber ?? "".PadLeft(20, ' '));
                Console.WriteLine($"Pro Response: ManufacturerId {PartNumber}, temp.Length {tmp.Length}");
                Array.ConstrainedCopy(tmp, 0, partNumber, 0, Math.Min(20, tmp.Length));

                tmp = Encoding.UTF8.GetBytes(FirmwareVersion ?? "".PadLeft(10, ' '));
                Console.WriteLine($"Pro Response: FirmwareVersion {FirmwareVersion}, temp.Length {tmp.Length}");
                Array.ConstrainedCopy(tmp, 0, firmwareVersion, 0, Math.Min(10, tmp.Length));

                tmp = Encoding.UTF8.GetBytes(ProductFamilyName ?? "".PadLeft(32, ' '));
                Console.WriteLine($"Pro Response: ProductFamilyName {ProductFamilyName}, temp.Length {tmp.Length}");
                Array.ConstrainedCopy(tmp, 0, productFamilyName, 0, Math.Min(32, tmp.Length));

                tmp = Encoding.UTF8.GetBytes(ProductName ?? "".PadLeft(32, ' '));
                Console.WriteLine($"Pro Response: ProductName {ProductName}, temp.Length {tmp.Length}");
                Array.ConstrainedCopy(tmp, 0, productName, 0, Math.Min(32, tmp.Length));

                tmp = Encoding.UTF8.GetBytes(SerialNumber ?? "".PadLeft(10, ' '));
                Console.WriteLine($"Pro Response: SerialNumber {SerialNumber}, temp.Length {tmp.Length}");
                Array.ConstrainedCopy(tmp, 0, serialNumber, 0, Math.Min(10, tmp.Length));

                tmp = Encoding.UTF8.GetBytes(DeviceLocation ?? "".PadLeft(32, ' '));
                Console.WriteLine($"Pro Response: DeviceLocation {DeviceLocation}, temp.Length {tmp.Length}");
                Array.ConstrainedCopy(tmp, 0, deviceLocation, 0, Math.Min(32, tmp.Length));
            }
            catch (Exception ex) { Console.WriteLine("Error building response bytes. " + ex.Message + " "); }
            finally
            {
                // Copy data from various parts into the buffer at proper offsets
                Buffer.BlockCopy(headerBytes, 0, buf, 0, 4);                    // Offset 0-3
                // Because this runs in finally, the layout is written even after a text-field
                // failure. Fields encoded before the error keep their bytes, and later ones stay
                // zero.
                Buffer.BlockCopy(protocolVersion, 0, buf, 4, 2);                // Offset 4-5
                Buffer.BlockCopy(responsePort, 0, buf, 6, 2);                   // Offset 6-7
                Buffer.BlockCopy(macAddressBytes, 0, buf, 8, 6);                // Offset 8-13
                Buffer.BlockCopy(ipAddress, 0, buf, 14, 4);                     // Offset 14-17
                // Offsets 18-33 are not written here, so they stay zero; the reserved pair
                // occupies 34-35.
                Buffer.BlockCopy(reserved, 0, buf, 34, 2);
                Buffer.BlockCopy(mac1Bytes, 0, buf, 36, 6);                     // Offset 36-41
                Buffer.BlockCopy(mac2Bytes, 0, buf, 42, 6);                     // Offset 42-47
                Buffer.BlockCopy(webServerPort, 0, buf, 48, 6);                 // Offset 48-53
                Buffer.BlockCopy(httpPort, 0, buf, 54, 6);                      // Offset 54-59
                Buffer.BlockCopy(partNumber, 0, buf, 60, 20);                   // Offset 60-79
                Buffer.BlockCopy(firmwareVersion, 0, buf, 80, 10);              // Offset 80-89
                Buffer.BlockCopy(productFamilyName, 0, buf, 90, 32);            // Offset 90-121
                Buffer.BlockCopy(productName, 0, buf, 122, 32);                 // Offset 122-153
                Buffer.BlockCopy(serialNumber, 0, buf, 154, 10);                // Offset 154-163
                Buffer.BlockCopy(deviceLocation, 0, buf, 164, 32);              // Offset 164-195
            }
            return buf;
        }

        /// <summary>
        /// Produces a newline-separated key=value listing headed by RTCP. Address comes from
        /// FromEndPoint and is empty when that is null.
        /// </summary>
        public override string ToString()
        {
            return $"RTCP\n" +
                $"Name={Name}\n" +
                $"Serial={SerialNumber}\n" +
                $"Mac1={Mac1}\n" +
                $"Mac2={Mac2}\n" +
                $"Type={Type}\n" +
                $"Status={Status}\n" +
                $"Address={IPV4AddressStr}";
        }

		/// <summary>
		/// Parses a received discovery response message
		/// </summary>
		/// <param name="message">A byte array containing the message content to parse</param>
		/// <param name="fromEndPoint">The IPEndPoint associated with the UDP packet containing the message</param>
		/// <returns>A DiscoveryResponse containing the parsed information</returns>
		/// <exception cref="Exception">If there was 0a problem parsing the message</exception>
		public static RTCProDiscoveryResponse Parse(byte[] message, System.Net.IPEndPoint fromEndPoint = null)
        {
            // Any failure is rethrown as a plain Exception whose text carries the inner message.
            // This covers an invalid header, a null message, or a message shorter than 196 bytes,
            // since the last field ends at offset 195.
            try
            {
                if (!IsValid(message))
                    throw new Exception("Invalid message header on RTCProDiscoveryResponse");
                Console.WriteLine($" Discovery Response Recieved from {fromEndPoint}: {message}");


                byte[] macBytes = new byte[6];                  // 6 bytes
                byte[] mac1Bytes = new byte[6];                 // 6 bytes
                byte[] mac2Bytes = new byte[6];                 // 6 bytes
                byte[] partNumber = new byte[20];
                byte[] productFamilyName = new byte[32];
                byte[] productName = new byte[32];
                byte[] serialNumber = new byte[10];
                byte[] deviceLocation = new byte[32];
                byte[] firmwareVersionBytes = new byte[10];

                // The six MAC bytes are turned into colon-separated hex, "AA:BB:CC:DD:EE:FF", the
                // form that ToByteArray reads.
                Buffer.BlockCopy(message, 8, macBytes, 0, macBytes.Length);
                Buffer.BlockCopy(message, 36, mac1Bytes, 0, mac1Bytes.Length);
                Buffer.BlockCopy(message, 42, mac2Bytes, 0, mac2Bytes.Length);
                // Offsets mirror ToByteArray's layout. Bytes 4-7 and 14-35 are skipped, so the
                // address reported later comes from fromEndPoint, not from the packet.
                Buffer.BlockCopy(message, 60, partNumber, 0, partNumber.Length);
                Buffer.BlockCopy(message, 80, firmwareVersionBytes, 0, firmwareVersionBytes.Length);
                Buffer.BlockCopy(message, 90, productFamilyName, 0, productFamilyName.Length);
                Buffer.BlockCopy(message, 122, productName, 0, productName.Length);
                Buffer.BlockCopy(message, 154, serialNumber, 0, serialNumber.Length);
                // Text fields are decoded whole, and only NUL bytes at either end are trimmed. So
                // "AB12" followed by 16 zero bytes gives "AB12", while space padding is kept.
                Buffer.BlockCopy(message, 164, deviceLocation, 0, deviceLocation.Length);

                // Create and return DiscoveryResponse object
                return new RTCProDiscoveryResponse
                {
                    Mac = BitConverter.ToString(macBytes).Replace('-', ':'),
                    FromEndPoint = fromEndPoint,
                    Mac1 = BitConverter.ToString(mac1Bytes).Replace('-', ':'),
                    Mac2 = BitConverter.ToString(mac2Bytes).Replace('-', ':'),
                    PartNumber = Encoding.UTF8.GetString(partNumber).Trim('\0'),
                    ProductFamilyName = Encoding.UTF8.GetString(productFamilyName).Trim('\0'),
                    ProductName = Encoding.UTF8.GetString(productName).Trim('\0'),
                    SerialNumber = Encoding.UTF8.GetString(serialNumber).Trim('\0'),
                    DeviceLocation = Encoding.UTF8.GetString(deviceLocation).Trim('\0'),
                    FirmwareVersion = Encoding.UTF8.GetString(firmwareVersionBytes).Trim('\0')
                };
            }
            catch (Exception ex)
            {
                // Wrapping drops the inner exception's type and stack, keeping only its message.
                throw new Exception("Unable to parse message to RTCProDiscoveryResponse: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks only the four ASCII header bytes "RTCP", not the length that Parse needs; a null
        /// message throws NullReferenceException.
        /// </summary>
        public static bool IsValid(byte[] message)
        {
            if (message.Length < 4 ||
			 message[0] != 0x52 ||    // 'R'
			 message[1] != 0x54 ||    // 'T'
			 message[2] != 0x43 ||    // 'C'
			 message[3] != 0x50)      // 'P'
			    return false;

		    return true;
        }
    }
}
