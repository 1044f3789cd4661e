/*
 * Runs a timed discovery search that starts one DiscoveryAgent for every IPv4 address on the given
 * interfaces. All agents share a single TProtocol instance, whose ResponseReceived event feeds
 * Responses, and they send and receive on the one port given to the constructor. ExecuteSearch
 * awaits the window and then stops; StartSearch returns at once and leaves a cancellable delayed
 * task to stop the search. Every start first stops any running search.
 */
using SyroNo.Base;
using ObroTro.NetInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace ObroTro.Discovery;

/// <summary>
/// Runs a discovery search on the given interfaces and collects the responses
/// </summary>
public class DiscoveryClient<TProtocol, TResponse> : NPCBase where TProtocol : IDiscoveryProtocol, new()
    where TResponse : IDiscoveryResponse
{
    private List<NetInterfaceInfo> m_Interfaces;
    private bool m_UseLocalBroadcast = true;
    private readonly int m_Port;
    private List<DiscoveryAgent<TProtocol>> m_DiscoveryAgents;

    public List<NetInterfaceInfo> Interfaces
    {
        get => m_Interfaces;
        set { Set(ref m_Interfaces, value); }
    }

    public bool UseLocalBroadcast
    {
        get => m_UseLocalBroadcast;
        set => Set(ref m_UseLocalBroadcast, value);
    }

    private int m_DiscoverySeconds = 10;
    public int DiscoverySeconds
    {
        get => m_DiscoverySeconds;
        set => Set(ref m_DiscoverySeconds, value);
    }

    private readonly ObservableCollection<TResponse> m_Responses = new ObservableCollection<TResponse>();
    public ObservableCollection<TResponse> Responses => m_Responses;

    public DiscoveryClient(List<NetInterfaceInfo> interfaces, int port)
    {
        m_Interfaces = interfaces;
        m_Port = port;
    }

    public async Task ExecuteSearch()
    {
        StartSearchNoCancel();
        // The window length is read once here, so changing DiscoverySeconds later does not shorten
        // this wait; with the default of 10 the agents run for ten seconds.
        await Task.Delay(TimeSpan.FromSeconds(m_DiscoverySeconds));
        StopSearch();
    }

    public void StartSearch()
    {
        StartSearchNoCancel();
        StartCancellationWait();
    }

    private void StartSearchNoCancel()
    {
        // A search still running is stopped first, so its agents do not go on receiving.
        StopSearch();
        // Keyed by the parsed address, so an address listed on two interfaces gets a single agent,
        // and the later entry wins.
        var localAddresses = new Dictionary<IPAddress, List<string>>();
        foreach (var i in Interfaces.Where(i => i.Name != "All"))
        {
            foreach (var ip in i.IPs.Where(i => i.IPV4Address != "NA"))
            {
                var addresses = new List<string>
                {
                    UseLocalBroadcast ? IPAddress.Broadcast.ToString() : IPAddressHelper.GetBroadcastAddress(ip.IPV4Address, ip.IPV4Subnet)
                };
                localAddresses[IPAddress.Parse(ip.IPV4Address)] = addresses;
            }
        }

        var discSendPorts = new[] { m_Port };
        var discRecvPort = m_Port;
        // A fresh protocol per search, subscribed once here, is shared by all agents, so replies
        // from every interface reach Protocol_ResponseReceived through one event.
        var discoveryProtocol = new TProtocol();
        discoveryProtocol.ResponseReceived += Protocol_ResponseReceived;
        m_DiscoveryAgents = new List<DiscoveryAgent<TProtocol>>();
        foreach (var localIface in localAddresses)
        {
            var discoveryAgent = new DiscoveryAgent<TProtocol>();
            m_DiscoveryAgents.Add(discoveryAgent);
            var localAddress = localIface.Key;
            var broadcastAddresses = localIface.Value.ToArray();
            discoveryAgent.Start(localAddress, discSendPorts, broadcastAddresses, discRecvPort, discoveryProtocol);
        }
    }

    private CancellationTokenSource m_SearchCancelSource;
    private void StartCancellationWait()
    {
        if (m_SearchCancelSource != null)
        {
            StopCancellationWait();
        }
        m_SearchCancelSource = new CancellationTokenSource();
        var token = m_SearchCancelSource.Token;
        // If StopCancellationWait cancels the token, the delay ends as Canceled and
        // OnlyOnRanToCompletion skips DoStopSearch; otherwise StopSearch runs from the
        // continuation, possibly on a thread-pool thread, and SearchComplete fires there.
        Task.Run(() => Task.Delay(TimeSpan.FromSeconds(m_DiscoverySeconds), token)).ContinueWith(DoStopSearch, TaskContinuationOptions.OnlyOnRanToCompletion);
    }

    private void StopCancellationWait()
    {
        if (m_SearchCancelSource == null) { return; }
        try { m_SearchCancelSource.Cancel(); } catch { }
        m_SearchCancelSource = null;
    }

    private void DoStopSearch(Task task)
    {
        StopSearch();
    }

    private void Protocol_ResponseReceived(object sender, DiscoveryResponseEventArgs e)
    {
        if(e.Response is TResponse response)
        {
            UpdateResponses(response);
        }
    }

    public void StopSearch()
    {
        // Returns early when no search is running, so ExecuteSearch's own stop after a manual stop
        // does not raise SearchComplete a second time.
        if (m_DiscoveryAgents == null) { return; }
        StopCancellationWait();
        foreach (var discoveryAgent in m_DiscoveryAgents)
        {
            discoveryAgent.Stop();
        }
        m_DiscoveryAgents = null;
        SearchComplete?.Invoke(this, EventArgs.Empty);
    }

    public EventHandler<EventArgs> SearchComplete;

    /// <summary>
    /// Keeps one entry per IPV4AddressStr: a later reply from the same address replaces the earlier
    /// one at its index, and entries stay from one search to the next.
    /// </summary>
    private void UpdateResponses(TResponse response)
    {
        var existingIndex = -1;
        for (var i = 0; i < m_Responses.Count; i++)
        {
            if(m_Responses[i].IPV4AddressStr == response.IPV4AddressStr)
            {
                existingIndex = i;
                break;
            }
        }
        if(existingIndex < 0)
        {
            m_Responses.Add(response);
        }
        else
        {
            m_Responses[existingIndex] = response;
        }
    }
}
