/*
 * Collects demo discovery replies and keeps the latest one per sender IP address. Matches lets a
 * caller test a packet's header. HandleReply parses the packet, replaces or appends it in the
 * shared list and then raises ResponseReceived. Replies hands out a copy of that list.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace ObroTro.Discovery.RTCDemo
{
    public class RTCDemoDiscoveryProtocol : IDiscoveryProtocol
	{
        public string ProtocolName
        {
            get { return "Demo Discovery Protocol"; }
        }

		public string RequestMessage => "demo";

        public event EventHandler<DiscoveryResponseEventArgs> ResponseReceived;

        public IEnumerable<DemoDiscoveryResponse> Replies
        {
            get { return new List<DemoDiscoveryResponse>(m_Replies); }
        }

		/// <summary>
		/// Both properties throw on any access.
		/// </summary>
		public string Header { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public int DelayMs { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		public void HandleReply(byte[] buffer, IPEndPoint fromEndPoint)
		{
            try
            {
                DemoDiscoveryResponse reply = DemoDiscoveryResponse.Parse(buffer, fromEndPoint);
                int foundAt = -1;
                for (int i = 0; i < m_Replies.Count; i++)
                {
                    if (m_Replies[i].FromEndPoint?.Address.ToString() == fromEndPoint.Address.ToString())
                    {
                        foundAt = i;
                        break;
                    }
                }
                if (foundAt < 0)
                    m_Replies.Add(reply);
                else
                    m_Replies[foundAt] = reply;

                // Fire the discovery information event
                ResponseReceived?.Invoke(this, new DiscoveryResponseEventArgs(reply));
            }
            catch(Exception ex)
            {
                // Parse failures are logged and swallowed, so no event fires and the list is
                // unchanged.
                Console.WriteLine("Exception processing discovery response: " + ex.Message);
            }
        }

		public bool Matches(byte[] reply)
		{
            return DemoDiscoveryResponse.IsValid(reply);
        }

        // List to hold replies that we have received
        readonly SynchronizedCollection<DemoDiscoveryResponse> m_Replies = new();
	}
}
