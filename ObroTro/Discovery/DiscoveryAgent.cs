using ObroTro.NetInfo;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ObroTro.Discovery
{
    /// <summary>
    /// General implementation of a host discovery agent, which broadcasts
    /// application layer messages to find arbitrary desired hosts or services
    /// on a network using a specific massage protocol and optionally framing
    /// structure.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DiscoveryAgent<T> where T : IDiscoveryProtocol
    {
        /// <summary>
        /// Interval between sending discovery requests
        /// </summary>
        int m_SendIntervalMS = 500;

        /// <summary>
        /// The signalling token source that allows an independent requester to
        /// cancel operations requested by the background tasks.
        /// </summary>
        CancellationTokenSource? m_TokenSource;

        /// <summary>
        /// Backing value for the running Start's cancellation token, which its sender and receive
        /// thread loops are handed
        /// </summary>
        CancellationToken? m_Token;

        /// <summary>
        /// Backing value for any exception thrown on startup that was unable to be checked
        /// immediately.
        /// </summary>
        Exception? m_Exception;

        /// <summary>
        /// Backing value for the protocol used to form discovery requests and apply protocol
        /// specific processing on receive
        /// </summary>
        IDiscoveryProtocol? m_Protocol;

        /// <summary>
        /// Backing value for the destination ports on which to send discovery messages. Most protocols
        /// will have a specific destination port agreed upon in the message protocol specification.
        /// </summary>
        int[]? m_SendToPorts;

        /// <summary>
        /// Backing value for the destination broadcast addresses for which to send discovery messages.
        /// By standard convention this is typically master subnet gateway subnet broadcast address or
        /// the local subnet broadcast address, in for fo 192.168.1.255. Some simple networks are protected
        /// from layer 2/network layer design and need to send to interface-specific broadcast addresses,
        /// such as on development workstations with hyper-v virtual ethernet adapters.
        /// </summary>
        string[]? m_BroadcastAddresses;
        
        /// <summary>
        /// Backing value for the local send/receive port from which to send the discovery messages
        /// and capture the associated response messages. Any recipient should respond back on the same
        /// port.
        /// </summary>
        int m_SendReceivePort;

        /// <summary>
        /// Local interface IP info to which this discovery sender/receiver is bound.
        /// </summary>
        System.Net.IPEndPoint m_LocalEndpoint;

        /// <summary>
        /// List of local interfaces used to avoid discovery self-discoveries.
        /// </summary>
        List<NetInterfaceInfo> m_LocalInterfaces;

        /// <summary>
        /// Backing value for the UdpClient used to send discovery messages
        /// </summary>
        UdpClient m_SendClient;

        /// <summary>
        /// Backing value for the UdpClient used to receive discovery messages
        /// </summary>
        UdpClient m_ReceiveClient;

        /// <summary>
        /// Number of ms to wait between sending the protocol message again after sending it for the
        /// specified ports. Default is 500. This has two purposes:
        /// 1. sets the cadence at which to send messages to not overload the network
        /// 2. sets the cadence at which to re-send messages, since all messages are fire-and-forget type
        /// </summary>
        public int SendIntervalMS
        {
            get { return this.m_SendIntervalMS; }
            set
            {
                // Zero and negative values are ignored and the previous interval is kept.
                if (value > 0)
                {
                    this.m_SendIntervalMS = value;
                }
            }
        }

        /// <summary>
        /// Start the discovery agent and send/receive threads on some local interface IP. The agent will listen for the response
        /// messages from the sent requests until discovery is cleared. In this implementation requests will continue to
        /// be sent and responses processed until the Stop() method is called.
        /// </summary>
        /// <param name="endpointIp">the local interface IP Address</param>
        /// <param name="sendToPorts">ports to which to send discovery requests</param>
        /// <param name="bcstAddresses">broadcast addresses to which to send the requests</param>
        /// <param name="sendReceivePort">local port number that should be used as the endpoint port for both sending requests and listening for responses.</param>
        /// <param name="protocol">the protocol object to use for building request messages and processing responses</param>
        /// <exception cref="Exception"></exception>
        public void Start(IPAddress endpointIp, int[] sendToPorts, string[] bcstAddresses, int sendReceivePort, IDiscoveryProtocol protocol)
        {
            // Rethrows a failure stored by an earlier send loop before any new state is set.
            ThrowExceptionIfNeeded();

            // A non-null token source means the agent is running; Stop clears it.
            if (m_TokenSource != null)
            {
                throw new Exception("Discovery agent is already running");
            }

            m_SendToPorts = sendToPorts;
            m_BroadcastAddresses = bcstAddresses;
            m_SendReceivePort = sendReceivePort;
            m_LocalEndpoint = new IPEndPoint(endpointIp, m_SendReceivePort);
            m_Protocol = protocol;
            m_TokenSource = new CancellationTokenSource();
            m_Token = m_TokenSource.Token;
            // Each loop gets this Start's token, so a loop left from an earlier Start never
            // reads the token of a later one.
            CancellationToken token = m_TokenSource.Token;
            // Local interfaces are read once per Start; later changes to them are not picked up.
            m_LocalInterfaces = NetInfoHelper.GetNetworkInterfaces();

            try
            {
                // open the receive UdpClient first so that we're ready to receive replies immediately when sent
                SetupReceiveClient();
                // start the reply handler thread
                Task.Run(() => ProcessReplies(token), token);

                // wait for receiver to get ready before sending request
                Thread.Sleep(50);
                // configure the receive UDP Client to send the requests as well.
                SetupSendClient();
                // The token passed to Task.Run only keeps a task from starting if Stop has already
                // cancelled; the running loops watch their token themselves.
                Task.Run(() => SendRequests(token), token);
            }
            catch
            {
                // A failed setup leaves the agent stopped, so it can be started again.
                Stop();
                throw;
            }
        }

        public void Stop()
        {
            ThrowExceptionIfNeeded();

            if (m_TokenSource != null)
            {
                // Cancel comes before the fields are cleared so the pending ReceiveAsync ends with
                // OperationCanceledException; the send loop is not woken and exits at its next
                // check, up to one SendIntervalMS later.
                m_TokenSource.Cancel();
                m_TokenSource = null;
                m_Token = null;
                m_LocalInterfaces = null;
                // Sockets are disposed last, after both loops have been told to stop.
                TeardownUdpClients();
            }
        }

        void SetupReceiveClient()
        {
            // Create the socket used to receive messages and associated reply data
            m_ReceiveClient = new UdpClient();
            // allow both server and receiver processes to listen on this socket for discovery requests
            m_ReceiveClient.ExclusiveAddressUse = false;
            m_ReceiveClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
            // ExclusiveAddressUse must be false before Bind so other processes can bind the same
            // port afterwards.
            m_ReceiveClient.Client.Bind(m_LocalEndpoint);
        }

        void SetupSendClient()
        {
            // The discovery messages are sent through the receive client's socket, so requests
            // leave from m_SendReceivePort and the replies reach the socket that ProcessReplies
            // reads on every OS.
            m_SendClient = m_ReceiveClient;
            m_SendClient.EnableBroadcast = true;
        }

        void TeardownUdpClients()
        {
            m_ReceiveClient?.Dispose();
            m_ReceiveClient = null;
            m_SendClient?.Dispose();
            m_SendClient = null;
        }

        /// <summary>
        /// Task loop to send discovery requests for the protocol message at the
        /// spcified interval.
        /// The request messages are sent to the specified broadcast addresses 
        /// on each specified port using the local interface endpoint specified.
        /// </summary>
        /// <returns></returns>
        async Task SendRequests(CancellationToken token)
        {
            try
            {
                // Missing setup ends the loop quietly without storing an exception.
                if (m_SendToPorts == null || m_BroadcastAddresses == null || m_Protocol == null)
                {
                    return;
                }

                
                // form endpoint list
                List<IPEndPoint> eps = new List<IPEndPoint>();
                // One endpoint per port and address pair, built once per Start; 2 ports and 3
                // addresses give 6 datagrams per round. A bad address string throws here and is
                // stored in m_Exception.
                foreach(int port in m_SendToPorts)
                {
                    foreach (string bcstAddress in m_BroadcastAddresses)
                    {
                        eps.Add(new IPEndPoint(IPAddress.Parse(bcstAddress), port));
                    }
                }

                // run loop until cancelled via external method invocation
                short messageCount = 0;
                // Ends when Stop cancels the token.
                while (!token.IsCancellationRequested)
                {
                    // count the messages sent
                    var str = m_Protocol.RequestMessage;
                    messageCount++;
                    var messageBytes = new List<byte>(16);
                    // RequestMessage is read every round and sent as ASCII, so non-ASCII
                    // characters go out as '?'.
                    messageBytes.AddRange(Encoding.ASCII.GetBytes(str));

                    // send this request to all the endpoints.
                    foreach (var ep in eps)
                    {
                        await m_SendClient.SendAsync(messageBytes.ToArray(), messageBytes.Count, ep);
                    }
                    // wait before sending again
                    await Task.Delay(SendIntervalMS);
                }
            }
            catch(Exception ex)
            {
                // Stored rather than rethrown because nothing awaits this task; the next Start or
                // Stop call rethrows it. A send cut short by Stop closing the socket is no failure.
                if (!token.IsCancellationRequested) m_Exception = ex;
            }
        }

        /// <summary>
        /// Task loop to process receive discovery replies from the network. This method exits when the 
        /// cancellation token source becomes signalled from the calling thread.
        /// </summary>
        /// <returns></returns>
        async Task ProcessReplies(CancellationToken token)
        {
            // Checks this Start's token on every pass.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // wait for response
                    var reply = await this.m_ReceiveClient.ReceiveAsync(token);

                    // Only datagrams the protocol's Matches accepts reach HandleReply, which also
                    // receives the sender's endpoint.
                    if (m_Protocol.Matches(reply.Buffer))
                    {
                        m_Protocol.HandleReply(reply.Buffer, reply.RemoteEndPoint);
                    }
                    else
                    {
                        Console.WriteLine("Reply cannot be recognized as a discovery message");
                    }
                }
                catch(OperationCanceledException)
                {
                    // Cancellation from Stop ends the loop here.
                    return;
                }
                catch(Exception ex)
                {
                    // A socket error or a failing reply handler is reported, and the loop goes on
                    // with the next reply.
                    Console.WriteLine(ex.Message);
                }
            }
        }

        bool EndpointIsLocal(IPEndPoint endpoint)
        {
            if (m_LocalInterfaces == null)
            {
                return false;
            }

            return m_LocalInterfaces.SelectMany(i => i.IPs).Any(i => i.IPV4Address == endpoint.Address.ToString());
        }

        /// <summary>
        /// Stops the loops, closes the sockets and clears the running state and the failure before
        /// throwing it, so it is thrown once and the agent can be started again.
        /// </summary>
        void ThrowExceptionIfNeeded() 
        {
            if(m_Exception != null)
            {
                // reset
                Exception exception = m_Exception;
                m_Exception = null;
                m_TokenSource?.Cancel();
                m_TokenSource = null;
                m_Token = null;
                TeardownUdpClients();
                throw exception;
            }
        }
    }
}
