/*
 * Carries one parsed reply, typed as object, to ResponseReceived handlers.
 */
using System;

namespace ObroTro.Discovery;

public class DiscoveryResponseEventArgs : EventArgs
{
    public object Response { get; }
    public DiscoveryResponseEventArgs(object response)
    {
        Response = response;
    }
}
