// Stands in for the SnmpSharpNet library, which no registry here serves.
// Sends a request to an agent over UDP and waits for its reply.
using System;
using System.Net;
using System.Net.Sockets;

namespace SnmpSharpNet
{
    public class UdpTarget
    {
        static Random _random = new Random();

        IPEndPoint _agent;
        int _timeout;
        int _retries;
        Socket _socket;

        /// <summary>
        /// The timeout is in milliseconds; retries counts the sends after the first.
        /// </summary>
        public UdpTarget(IPAddress agent, int port, int timeout, int retries)
        {
            _agent = new IPEndPoint(agent, port);
            _timeout = timeout;
            _retries = retries;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }

        /// <summary>
        /// Sends the PDU and returns the reply with the same request id, or null when none came
        /// within the timeout after every retry. A PDU with request id 0 is given a random one.
        /// </summary>
        public SnmpPacket Request(Pdu pdu, IAgentParameters param)
        {
            if (pdu.RequestId == 0)
            {
                pdu.RequestId = _random.Next(1, int.MaxValue / 2);
            }
            byte[] request = SnmpPacket.Encode(param, pdu);
            byte[] buffer = new byte[65535];

            for (int attempt = 0; attempt <= _retries; attempt++)
            {
                _socket.SendTo(request, _agent);
                DateTime end = DateTime.Now.AddMilliseconds(_timeout);
                int left;
                // Replies to earlier requests that come late are read and passed over.
                while ((left = (int)(end - DateTime.Now).TotalMilliseconds) > 0 && _socket.Poll(left * 1000, SelectMode.SelectRead))
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    _socket.ReceiveFrom(buffer, ref from);
                    SnmpPacket reply = SnmpPacket.Decode(buffer);
                    if (reply.Pdu.RequestId == pdu.RequestId)
                    {
                        return reply;
                    }
                }
            }
            return null;
        }

        public void Close()
        {
            _socket.Close();
        }
    }
}
