using System.Net;

namespace ObroTro.Discovery.PrinoTecPro;

/// <summary>
/// Like the base protocol, this raises ResponseReceived for every parsed reply. It keys records
/// by the sender endpoint's address rather than by a field inside the reply.
/// </summary>
public class RTCProDiscoveryProtocol : IDiscoveryProtocol
{
    public string ProtocolName => "PrinoTec Pro Discovery Protocol";
    public string Header { get; set; } = "RTCP";
    public string RequestMessage => "RTCP";
    public int DelayMs { get; set; } = 1000;
    public event EventHandler<DiscoveryResponseEventArgs>? ResponseReceived;

    private readonly SynchronizedCollection<RTCProDiscoveryResponse> m_Replies = [];
    public IEnumerable<RTCProDiscoveryResponse> Replies => new List<RTCProDiscoveryResponse>(m_Replies);

    public void HandleReply(byte[] buffer, IPEndPoint fromEndPoint)
    {
        try
        {
            // Any parse exception is caught below, so that packet neither updates the records nor
            // notifies subscribers.
            RTCProDiscoveryResponse response = RTCProDiscoveryResponse.Parse(
                buffer,
                fromEndPoint
            );

            int idx = -1;
            for (int i = 0; i < m_Replies.Count; i++)
            {
                // A record with no FromEndPoint never matches, so such replies are always
                // appended.
                if (m_Replies[i].FromEndPoint?.Address.ToString() == fromEndPoint.Address.ToString())
                {
                    idx = i;
                    break;
                }
            }

            // Replacement keeps a single record per sender address. Subscribers are notified on
            // updates as well as on first sight.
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

    public bool Matches(byte[] reply)
    {
        return RTCProDiscoveryResponse.IsValid(reply);
    }
}
