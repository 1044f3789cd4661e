/*
 * Carries a demo server's reply as newline-separated text: the "demo" header followed by ip=,
 * name= and caps= lines. ToByteArray writes that text as UTF-8, and Parse reads it back by
 * checking the header with IsValid, then the line count and each prefix, before stripping the
 * prefixes. The MAC, part number and firmware properties return fixed values that the text does
 * not carry.
 */
using System;
using System.Text;
using System.Net;
using Newtonsoft.Json;

namespace ObroTro.Discovery.RTCDemo
{
	public class DemoDiscoveryResponse : IDiscoveryResponse
	{
		public string IPV4AddressStr { get; set; }
		
        public string ServerName { get; set; }
        public string Capabilities { get; set; }

        [JsonIgnore]
        public IPEndPoint FromEndPoint { get; set; }

        public byte[] ToByteArray()
        {
            var str = "demo" + 
                $"\nip={IPV4AddressStr}" +
                $"\nname={ServerName}" +
                $"\ncaps={Capabilities}";
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Parses a received discovery response message
        /// </summary>
        /// <param name="message">A byte array containing the message content to parse</param>
        /// <param name="fromEndPoint">The IPEndPoint associated with the UDP packet containing the message</param>
        /// <returns>A DiscoveryResponse containing the parsed information</returns>
        /// <exception cref="Exception">If there was 0a problem parsing the message</exception>
        public static DemoDiscoveryResponse Parse(byte[] message, IPEndPoint fromEndPoint = null)
        {
            try
            {
                if (!IsValid(message))
                    throw new Exception("Invalid message header on DemoDiscoveryResponse");

                var str = Encoding.UTF8.GetString(message);
                var parts = str.Split('\n');
				// Exactly four lines are required, so a trailing newline or an extra line fails.
				// IsValid alone accepts anything starting with "demo", such as "demoX", which the
				// next check rejects.
				if (parts.Length != 4)
					throw new Exception("Invalid number of parts in DemoDiscoveryResponse");
				if (parts[0] != "demo")
					throw new Exception("Message header not 'demo' on DemoDiscoveryResponse");
                if (!parts[1].StartsWith("ip="))
                    throw new Exception("Invalid server address on DemoDiscoveryResponse");
                if (!parts[2].StartsWith("name="))
                    throw new Exception("Invalid server name on DemoDiscoveryResponse");
                if (!parts[3].StartsWith("caps="))
                    throw new Exception("Invalid capabilities on DemoDiscoveryResponse");
                return new DemoDiscoveryResponse
                {
                    FromEndPoint = fromEndPoint,
                    IPV4AddressStr = parts[1].Substring(3),
                    ServerName = parts[2].Substring(5),
                    Capabilities = parts[3].Substring(5)
                };
			}
			catch(Exception ex)
            {
				throw new Exception("Unable to parse message to DemoDiscoveryResponse: " + ex.Message);
			}
		}

		public static bool IsValid(byte[] message)
		{
            if (message.Length < 4 ||
                message[0] != 0x64 ||   // 'd'
                message[1] != 0x65 ||   // 'e'
                message[2] != 0x6d ||   // 'm'
                message[3] != 0x6f)     // 'o'
                return false;

            return true;
		}

        /// <summary>
        /// Constant values, the same for every reply.
        /// </summary>
        [JsonIgnore]
        public string PartNumberStr { get { return "0000"; } }
        [JsonIgnore]
        public string FirmwareVersionStr { get { return "0.0.0.0"; } }
        [JsonIgnore]
        public string MacAddressStr { get { return "00:00:00:00:00:00";} }
    }
}
