/*
 * Supplies StreamChanel with a TCP stream: OpenStream connects a TcpClient to Address and Port,
 * throwing a timed-out SocketException after ConnectionTimeout milliseconds, and CloseStream
 * closes and forgets the client.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace PM5000ET.Core.Chanels
{
    /// <summary>
    /// Link to the monitor over TCP/IP.
    /// </summary>
    public class TCPChanel : StreamChanel
    {
        private TcpClient _client;

        public IPAddress Address { get; set; }
        public int Port { get; set; }

        protected override Stream OpenStream()
        {
            _client = new TcpClient(Address.AddressFamily);
            if (!_client.ConnectAsync(Address, Port).Wait(ConnectionTimeout))
                throw new SocketException((int)SocketError.TimedOut);
            return _client.GetStream();
        }

        protected override void DiscardInput()
        {
            var stream = _client.GetStream();
            var buffer = new byte[1024];
            // Available counts bytes already received, so the loop drains only what is buffered
            // and never waits for more.
            while (_client.Available > 0)
                stream.Read(buffer, 0, buffer.Length);
        }

        protected override void CloseStream()
        {
            if (_client != null)
                _client.Close();
            _client = null;
        }
    }
}
