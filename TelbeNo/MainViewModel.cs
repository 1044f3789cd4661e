/*
 * Finds devices on the local network by UDP broadcast and exposes them to a WPF window for
 * browsing, web launch and identify requests. Load fills the interface list and re-reads it
 * whenever network addresses change. Search runs RTCCompactDiscovery, which hands one protocol
 * object to DoDiscovery, lets per-address agents collect replies into it for a fixed window, and
 * then copies the replies into RTCCompactDevices keyed by MAC. The Searching flag blocks
 * overlapping searches and drives the search button's text and enabled state.
 */
using SyroNo.Base;
using ObroTro.NetInfo;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.IO;
using ObroTro.Discovery.PrinoTecCompact;
using ObroTro.Discovery;

namespace TelbeNo
{
    public class MainViewModel : NPCBase
    {
        /// <summary>
        /// Setting this also notifies SearchIsEnabled and SearchText, since both are computed from
        /// the backing field and have no setters of their own.
        /// </summary>
        public bool Searching
        {
            get { return m_Searching; }
            set
            {
                Set(ref m_Searching, value);
                RaisePropertyChanged(nameof(SearchIsEnabled));
                RaisePropertyChanged(nameof(SearchText));
            }
        }
        private bool m_Searching = false;

        public bool SearchIsEnabled => !m_Searching;

        public string SearchText
        {
            get
            {
                if (m_Searching)
                    return "Searching...";
                else
                    return "Search Again";
            }
        }
        /// <summary>
        /// Address captured when identify starts; a later stop call reuses it instead of the
        /// current selection.
        /// </summary>
        private string identifyAddr;

        public List<NetInterfaceInfo> Interfaces
        {
            get { return m_Interfaces; }
            set { Set(ref m_Interfaces, value); }
        }
        List<NetInterfaceInfo> m_Interfaces;

        public NetInterfaceInfo SelectedInterface
        {
            get { return m_SelectedInterface; }
            set { Set(ref m_SelectedInterface, value); }
        }
        NetInterfaceInfo m_SelectedInterface;

        public IDiscoveryResponse SelectedDevice
        {
            get { return m_SelectedDevice; }
            set { Set(ref m_SelectedDevice, value); }
        }
        private IDiscoveryResponse m_SelectedDevice;

        public ObservableCollection<RTCCompactDiscoveryResponse> RTCCompactDevices
        {
            get { return m_RTCCompactDevices; }
            set { Set(ref m_RTCCompactDevices, value); }
        }
        ObservableCollection<RTCCompactDiscoveryResponse> m_RTCCompactDevices = new ObservableCollection<RTCCompactDiscoveryResponse>();

        /// <summary>
        /// Interfaces are read before subscribing, so the first list comes from this call; each
        /// later address change replaces the list and resets the selection.
        /// </summary>
        public async Task Load()
        {
            await GetInterfaces();
            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
        }

        public async Task GetInterfaces()
        {
            // Enumeration runs on the thread pool; the pseudo-entry named "All" is then put at
            // index 0 and selected, which GetEndpointIps treats as a request for every interface's
            // addresses.
            var ifaces = await Task.Run(() => NetInfoHelper.GetNetworkInterfaces());

            ifaces.Insert(0, new NetInterfaceInfo() { Name = "All" });
            Interfaces = ifaces;
            SelectedInterface = Interfaces[0];
        }

        public async Task Search()
        {
            // A call while a search runs, or before an interface is chosen, returns at once
            // without touching the device list.
            if (Searching || SelectedInterface == null)
                return;

            Searching = true;
            await RTCCompactDiscovery();
            if (RTCCompactDevices.Count == 0)
                MessageBox.Show("No Devices Discovered - Check Wiring, Verify Firewall Settings, or Contact IT Administator", "No Devices Discovered", MessageBoxButton.OK, MessageBoxImage.Warning);
            Searching = false;

        }

        public void LaunchWebpage()
        {
            // The selection's IPv4 text becomes the host of a plain http URL; shell execution
            // hands that URL to the system's default handler.
            if (SelectedDevice?.IPV4AddressStr != null)
            {
                Process.Start(new ProcessStartInfo()
                {
                    FileName = "http://" + SelectedDevice.IPV4AddressStr,
                    UseShellExecute = true
                });
            }
            else
                MessageBox.Show("No unit was selected!", "Error");

        }

        /// <summary>
        /// state 1 starts identifying and 0 stops it; the button shows the next action before the
        /// request and stays disabled until a response or failure. Returns true only for an HTTP
        /// 200 response, which the caller uses to flip its state.
        /// </summary>
        public async Task<bool> IdentifyCradle(int state, Button IdButton)
        {
            // A stop goes to the address saved at start, even when a new search cleared the selection.
            if ((state == 1 ? SelectedDevice?.IPV4AddressStr : identifyAddr) != null)
            {
                if (state == 1)
                {
                    identifyAddr = SelectedDevice.IPV4AddressStr;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + identifyAddr + "/api/identify?enable=" + state);
                request.Method = "POST";
                request.Timeout = 30000;
                try
                {
                    if (state == 1)
                        IdButton.Content = "Stop Identify " + identifyAddr;
                    else
                        IdButton.Content = "Start Identify";
                    IdButton.IsEnabled = false;

                    using HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync());
                    IdButton.IsEnabled = true;
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        MessageBox.Show("Response Error", "Error");
                        return false;
                    }
                    else
                        return true;

                }
                catch (WebException)
                {
                    MessageBox.Show("Selected Device to Identify is Unreachable or Request Timed Out - Verify NIC Settings", "Identify Response Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    IdButton.IsEnabled = true;
                    IdButton.Content = "Start Identify";
                    return false;
                }
            }
            else
            {
                MessageBox.Show("No unit was selected!", "Error");
                return false;
            }           
        }
        /// <summary>
        /// Gives the local IPv4 addresses to bind agents to: with "All" selected, those of every
        /// listed interface, otherwise the selected one's, dropping "NA" entries. Nothing selected
        /// gives an empty list, so no agents start.
        /// </summary>
        List<string> GetEndpointIps()
        {
            if (SelectedInterface == null)
                return new List<string>();

            var r = new List<string>();
            if (SelectedInterface.Name == "All")
                r.AddRange(Interfaces.SelectMany(i => i.IPs.Where(e => e.IPV4Address != "NA")).Select(i => i.IPV4Address));
            else
                r.AddRange(SelectedInterface.IPs.Where(i => i.IPV4Address != "NA").Select(i => i.IPV4Address));
            return r;
        }

        public async Task RTCCompactDiscovery()
        {
            RTCCompactDevices.Clear();
            var protocol = new RTCCompactDiscoveryProtocol();
            await DoDiscovery<RTCCompactDiscoveryProtocol, RTCCompactDiscoveryResponse>("PrinoTecCompact Host", protocol);
            Console.WriteLine($"Reply count: {protocol.Replies.Count()}");
            foreach (RTCCompactDiscoveryResponse reply in protocol.Replies)
            {
                // Each reply rebuilds the list without entries of the same MAC and appends the
                // reply, so the latest reply per MAC wins and moves to the end. Example: replies
                // A(mac1), B(mac2), C(mac1) give [B, C]. Entries with a null Mac never match and
                // are never removed.
                RTCCompactDevices = new ObservableCollection<RTCCompactDiscoveryResponse>(RTCCompactDevices.Where(r => r.Mac?.Equals(reply.Mac) != true))
                {
                    reply
                };
            }
        }

        /// <summary>
        /// One DiscoveryAgent per local address, each bound to it, broadcasting on the send port
        /// and listening on the receive port; all share the caller's protocol object, where replies
        /// accumulate for the caller to read afterwards.
        /// </summary>
        public async Task DoDiscovery<TProtocol, TResponse>(string type, TProtocol protocol)
            where TProtocol : IDiscoveryProtocol
            where TResponse : IDiscoveryResponse
        {
            int[] sendToPorts = { 50505 };
            List<string> endpointIps = GetEndpointIps();
            int receivePort = 7070;
            string[] broadcastAddresses = { "255.255.255.255" };

            var discoveryAgents = new Dictionary<string, DiscoveryAgent<TProtocol>>();
            foreach (var endpointIp in endpointIps)
                discoveryAgents[endpointIp] = new DiscoveryAgent<TProtocol>();

            try
            {
                // Start parallel discovery agent discovery
                // There is one agent per ethernet interface.
                Parallel.ForEach(discoveryAgents.Keys, (endpointIp) =>
                {
                    try
                    {
                        discoveryAgents[endpointIp].Start(IPAddress.Parse(endpointIp), sendToPorts, broadcastAddresses, receivePort, protocol);
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        // ignore exceptions from multiple sockets on Mac,
                        // for which error is already in use
                    }
                });

                // Replies are gathered only during this 1.5 second wait; the finally block then
                // stops every agent, including any whose Start failed.
                await Task.Delay(1500);
            }
            finally
            {
                // Stop all discovery agents
                Parallel.ForEach(discoveryAgents.Keys, (endpointIp) =>
                {
                    discoveryAgents[endpointIp].Stop();
                });
            }
        }

        /// <summary>
        /// Async void because it is an event handler; it refreshes the interface list, which also
        /// resets the selection to "All".
        /// </summary>
        private async void AddressChangedCallback(object sender, EventArgs e)
        {
            await GetInterfaces();
        }

    }
}
