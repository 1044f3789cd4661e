using ObroTro;
using ObroTro.Discovery;
using System;
using System.Net;

namespace ObroTro.Discovery.PrinoTecCompact;

//This was reconstructed based on packet capture
public class RTCCompactDiscoveryRequest
{
    //--> 21
    //0000 52 54 41 44 01 40 09 00  ff ff ff ff 01 00 01 00    RTAD.@.. ........
    //0010 ff 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00    ........ ........
    //0020 ff ff ff ff 00 00 00 00  00 00 00 00 00 00 00 ff    ........ ........
    //0030 ff ff ff ff ff ff ff ff  00 00 00 00 00 00 00 00    ........ ........
    //0040 00 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00    ........ ........
    //0050 00 00 00 00 00 00                                   ......

    //--> 22
    //0000 52 54 41 44 01 40 09 00  ff ff ff ff 01 00 01 00    RTAD.@.. ........
    //0010 ff 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00    ........ ........
    //0020 00 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00    ........ ........
    //0030 00 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00    ........ ........
    //0040 00 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00    ........ ........
    //0050 00 00 00 00 00 00                                   ......

    public byte[] Header { get; } = { 0x52, 0x54, 0x41, 0x44, 0x01 };
    public IPEndPoint FromEndPoint { get; set; }

    /// <summary>
    /// Only the five header bytes are sent, not the longer captured requests shown above.
    /// </summary>
    public byte[] ToByteArray()
    {
        // Create a message that we can broadcast
        return (byte[])Header.Clone();
    }

    public static RTCCompactDiscoveryRequest Parse(byte[] message, IPEndPoint fromEndPoint = null)
    {
        if (!IsValid(message))
        {
            throw new Exception("Invalid message header on RTCCompactDiscoveryRequest");
        }

        return new RTCCompactDiscoveryRequest
        {
            FromEndPoint = fromEndPoint
        };
    }

    /// <summary>
    /// Checks only the four signature bytes; the fifth header byte is not compared.
    /// </summary>
    public static bool IsValid(byte[] message)
    {
        // A message shorter than 4 bytes is rejected before indexing, so it cannot throw here.
        if (message.Length < 4 || message[0] != 0x52 || message[1] != 0x54 || message[2] != 0x41 || message[3] != 0x44)
        {
            return false;
        }
        return true;
    }
}
