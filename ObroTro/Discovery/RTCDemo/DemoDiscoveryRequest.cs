using System;
using System.Net;

namespace ObroTro.Discovery.RTCDemo
{
    /// <summary>
    /// The demo request is only the 4-byte header "demo"; it has no other fields.
    /// </summary>
    public class DemoDiscoveryRequest
    {
        public byte[] Header { get; } = new byte[4] { 0x64, 0x65, 0x6d, 0x6f };      //"demo"

        #region Interface

        public byte[] ToByteArray()
        {
            // Returns a copy, so callers cannot change the shared Header array.
            return (byte[])Header.Clone();
        }

        /// <summary>
        /// Parses a received discovery request message
        /// </summary>
        /// <param name="message">A byte array containing the message content to parse</param>
        /// <param name="fromEndPoint">The IPEndPoint from where the message was sent</param>
        /// <returns>A DemoDiscoveryRequest containing the parsed information</returns>
        /// <exception cref="Exception">If there was a problem parsing the message</exception>
        public static DemoDiscoveryRequest Parse(byte[] message, IPEndPoint fromEndPoint = null)
        {
            if (!IsValid(message))
                throw new Exception("Invalid message header on DemoDiscoveryRequest");

            return new DemoDiscoveryRequest { FromEndPoint = fromEndPoint };
        }

        public static bool IsValid(byte[] message)
        {
            // Any message that starts with these four bytes passes, including a demo response.
            if (message.Length < 4 ||
                message[0] != 0x64 ||    // 'd'
                message[1] != 0x65 ||    // 'e'
                message[2] != 0x6d ||    // 'm'
                message[3] != 0x6f)      // 'o'
                return false;

            return true;
        }

        public IPEndPoint FromEndPoint { get; set; }

        #endregion
    }
}
