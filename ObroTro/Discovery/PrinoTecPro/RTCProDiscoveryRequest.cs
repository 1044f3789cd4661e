/*
 * Checks and wraps a discovery request whose first four bytes match a fixed header. Parse
 * validates with IsValid, throws on a mismatch and keeps only the sender endpoint.
 */
using System.Net;

namespace ObroTro.Discovery.PrinoTecPro;

public class RTCProDiscoveryRequest
{
    public IPEndPoint? FromEndPoint { get; set; }
    public byte[] Header { get; } = [0x52, 0x54, 0x43, 0x50];
    /// <summary>
    /// The clone keeps callers from changing this instance's Header bytes through the returned
    /// array.
    /// </summary>
    public byte[] ToByteArray() => (byte[])Header.Clone();

    public static RTCProDiscoveryRequest Parse(byte[] message,
            IPEndPoint? fromEndPoint = null)
    {
        if (!IsValid(message))
            throw new Exception("Invalid message header on RTCProDiscoveryRequest");

        Console.WriteLine($" Discovery Request Recieved from {fromEndPoint}: {message}");
        return new RTCProDiscoveryRequest
        {
            FromEndPoint = fromEndPoint
        };
    }

    public static bool IsValid(byte[] message)
    {
        // Messages under four bytes fail before any indexing; bytes after the header are ignored.
        return !(message.Length < 4 || message[0] != 0x52 ||
            message[1] != 0x54 ||
            message[2] != 0x43 ||
            message[3] != 0x50);
    }
}
