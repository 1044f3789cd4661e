using System.Net;
using System.Net.Sockets;

namespace ObroTro.Discovery;

/// <summary>
/// Broadcast discovery for devices that reply with the fixed layout in DiscoveryResponse. It keeps
/// one reply per source address, and a newer reply replaces the older one.
/// </summary>
public class DiscoveryProtocol : IDiscoveryProtocol
{

    /// <summary>
    ///     The header is used to match incoming messages. It should also be
    ///     defined in the request. Should be some unique string that was also in the
    ///     request message.
    /// </summary>
    public string Header { get; set; } = "RTAD";

    /// <summary>
    ///     The packet of data to send asking for a reply.
    /// </summary>
    public string RequestMessage
    {
        get
        {
            // An RTCP request is only the header bytes. Every other header is followed by one
            // request-code byte.
            if (Header == "RTCP")
            {
                byte[] txBuffer = new byte[Header.Length];
                byte[] b = System.Text.Encoding.UTF8.GetBytes(Header);
                Buffer.BlockCopy(
                    b,
                    0,
                    txBuffer,
                    0,
                    Math.Min(txBuffer.Length, b.Length)
                );

                return System.Text.Encoding.UTF8.GetString(txBuffer, 0, txBuffer.Length);
            }
            else
            {
                // One extra byte holds the request code, so a 4-character header gives a 5-byte
                // request.
                byte[] txBuffer = new byte[Header.Length + 1];
                byte[] b = System.Text.Encoding.UTF8.GetBytes(Header);
                Buffer.BlockCopy(
                    b,
                    0,
                    txBuffer,
                    0,
                    Math.Min(txBuffer.Length, b.Length)
                );
                // The request code always goes in the last byte, after the header.
                txBuffer[txBuffer.Length - 1] = m_REQUEST_CODE;

                return System.Text.Encoding.UTF8.GetString(txBuffer, 0, txBuffer.Length);
            }
        }
    }

    public string ProtocolName => Header;

    /// <summary>
    ///     How long to wait for responses to the discovery
    /// </summary>
    public int DelayMs { get; set; }

    public int RecievePort { get; set; }

    /// <summary>
    ///     The upd port on which the broadcast is sent to find devices
    /// </summary>
    public int SearchPort { get; set; }

    /// <summary>
    ///     Collection of parsed device info from replies. This automatically clears out old records,
    ///     so we don't have duplicates.
    /// </summary>
    private readonly SynchronizedCollection<DiscoveryResponse> m_Replies = [];
    public IEnumerable<DiscoveryResponse> Replies => new List<DiscoveryResponse>(m_Replies);

    /// <summary>
    ///     Request code passed into the Discovery Protocol on the RTAD/BITE3 Devices. This may be deprecated depending on the version of firmware.
    /// </summary>
    private static readonly byte m_REQUEST_CODE = 1;

    public DiscoveryProtocol(string header, int delay, int searchPort, int recievePort)
    {
        Header = header;
        DelayMs = delay;
        RecievePort = recievePort;
        SearchPort = searchPort;
    }
    public event EventHandler<DiscoveryResponseEventArgs> ResponseReceived;
    /// <summary>
    /// Parses the reply, drops it if its IPV4 field differs from the UDP source address, then adds
    /// or replaces the record for that address and raises ResponseReceived. Exceptions are logged
    /// and swallowed, so one bad packet does not stop the caller's receive loop.
    /// </summary>
    public void HandleReply(byte[] buffer, IPEndPoint fromEndPoint)
    {
        DiscoveryResponse? response = null;
        try
        {
            response = DiscoveryResponse.Parse(
                buffer,
                fromEndPoint,
                Header
            );

            if (response != null)
            {
                // The address the device reports about itself must equal the address the packet
                // actually came from.
                if (!response.IPV4.Equals(fromEndPoint.Address))
                {
                    response = null;
                }
            }

            if (response == null) return;

            // Linear search by address string. Records are keyed by sender address, not MAC, so a
            // device that changes address gets a second record.
            int idx = -1;
            for (int i = 0; i < m_Replies.Count; i++)
            {
                if (m_Replies[i].IPV4.ToString() == fromEndPoint.Address.ToString())
                {
                    idx = i;
                    break;
                }
            }

            if (idx < 0)
                // add if it doesnt exist
                m_Replies.Add(response);
            else
                // update if it exists
                m_Replies[idx] = response;

            // notify the subscribers
            ResponseReceived?.Invoke(this, new DiscoveryResponseEventArgs(response));
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception processing discovery response: " + e.Message);
        }
    }

    /// <summary>
    /// Only the first four bytes are compared with the header. Buffers of five bytes or fewer never
    /// match.
    /// </summary>
    public bool Matches(byte[] buffer)
    {
        if (buffer.Length <= 5) return false;
        byte[] headerFromMessage = new byte[4];
        // If the header encodes to fewer than four bytes, the loop below indexes past
        // compareBuffer. The exception is caught and reported as no match.
        byte[] compareBuffer = System.Text.Encoding.UTF8.GetBytes(Header);
        Array.ConstrainedCopy(
            buffer,
            0,
            headerFromMessage,
            0,
            Math.Min(
                headerFromMessage.Length,
                compareBuffer.Length)
        );

        try
        {
            for (int i = 0; i < headerFromMessage.Length; i++)
            {
                if (headerFromMessage[i] != compareBuffer[i])
                {
                    return false;
                }
            }
        }

        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
            return false;
        }

        return true;
    }
}
