using System;
using System.Net;

namespace ObroTro.Discovery;

/// <summary>
/// A discovery protocol implementation that can interpret discovery responses from one or more endpoints
/// </summary>
public interface IDiscoveryProtocol
{
    string ProtocolName { get; }
    string RequestMessage { get; }

    /// <summary>
    /// Called for each received buffer; implementations raise ResponseReceived for replies they
    /// accept.
    /// </summary>
    void HandleReply(byte[] buffer, IPEndPoint fromEndPoint);
    bool Matches(byte[] buffer);
    event EventHandler<DiscoveryResponseEventArgs> ResponseReceived;
}
