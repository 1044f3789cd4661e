/*
 * Turns raw discovery replies into RTCCompactDiscoveryResponse objects and keeps the latest one
 * per sender IP address in a synchronized list. It raises ResponseReceived for each reply that
 * parses. A reply that fails to parse is only logged to the console, so no event fires for it.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ObroTro.Discovery.PrinoTecCompact;

/// <summary>
/// PrinoTec Compact Discovery Protocol
/// </summary>
public class RTCCompactDiscoveryProtocol : IDiscoveryProtocol
{
    public string ProtocolName => "PrinoTec Compact Discovery Protocol";

    public string RequestMessage => "RTAD\u0001";

    public event EventHandler<DiscoveryResponseEventArgs> ResponseReceived;

    private readonly SynchronizedCollection<RTCCompactDiscoveryResponse> m_Replies = new SynchronizedCollection<RTCCompactDiscoveryResponse>();

    /// <summary>
    /// Returns a copy, so callers can enumerate while replies keep arriving.
    /// </summary>
    public IEnumerable<RTCCompactDiscoveryResponse> Replies => new List<RTCCompactDiscoveryResponse>(m_Replies);

    public void HandleReply(byte[] buffer, IPEndPoint fromEndPoint)
    {
        try
        {
            var response = RTCCompactDiscoveryResponse.Parse(buffer, fromEndPoint);
            var atIndex = -1;
            for (var i = 0; i < m_Replies.Count; i++)
            {
                // Matched on sender address text only, so a second reply from the same host
                // replaces the first even when it comes from another port.
                if (m_Replies[i].FromEndPoint?.Address.ToString() == fromEndPoint.Address.ToString())
                {
                    atIndex = i;
                    break;
                }
            }
            if (atIndex < 0)
            {
                m_Replies.Add(response);
            }
            else
            {
                m_Replies[atIndex] = response;
            }
            ResponseReceived?.Invoke(this, new DiscoveryResponseEventArgs(response));
        }
        catch (Exception eX)
        {
            Console.WriteLine($"Exception processing discovery response: {eX.Message}");
        }
    }

    public bool Matches(byte[] reply)
    {
        return RTCCompactDiscoveryResponse.IsValid(reply);
    }
}
