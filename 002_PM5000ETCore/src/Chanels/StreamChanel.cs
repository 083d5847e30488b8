using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PM5000ET.Core.Interfaces;

namespace PM5000ET.Core.Chanels
{
    /// <summary>
    /// The talk with the monitor, shared by the TCP and serial links; only opening the stream
    /// differs.
    /// Wire format: plain ASCII lines ending in CR LF. A query is one line, for example
    /// "P68,G,0" or "m". A reply is a block of lines closed by an empty line: one line for a
    /// Single query ("Ok", "Proc", "Er", or "P68#200" for a read), any number of lines for a File
    /// ("m", the daily lines) or History query.
    /// One query is on the wire at a time; SendCommand returns once its reply has been handed to
    /// OnReceived on the caller's thread.
    /// </summary>
    public abstract class StreamChanel : IChanel
    {
        #region Fields
        private readonly object _sync = new object();
        private readonly byte[] _buffer = new byte[4096];
        private readonly StringBuilder _pending = new StringBuilder();
        private Stream _stream;
        private ChanelStatus _status = ChanelStatus.Disconnected;
        #endregion

        public event EventHandler OnClose;
        public event EventHandler OnOpen;
        public event EventHandler<DataPack> OnReceived;
        public event EventHandler<DataPack> OnReceivedBlock;
        public event EventHandler<DataPack> OnSended;
        public event EventHandler<Exception> OnTimeout;
        public event EventHandler OnNotReply;
        public event EventHandler<Exception> OnError;
        public event EventHandler OnConnecting;

        #region Properties
        public int ConnectionTimeout { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        /// <summary>
        /// How many times a query is sent before the monitor counts as not replying.
        /// </summary>
        public int CountRepeate { get; set; }

        public ChanelStatus Status
        {
            get { return _status; }
        }
        #endregion

        protected StreamChanel()
        {
            ConnectionTimeout = 30000;
            ReadTimeout = 5000;
            WriteTimeout = 5000;
            CountRepeate = 5;
        }

        #region Link
        /// <summary>
        /// Opens the stream within ConnectionTimeout.
        /// </summary>
        protected abstract Stream OpenStream();

        /// <summary>
        /// Drops what arrived after an earlier reply, so a late answer is not taken for the next one.
        /// </summary>
        protected abstract void DiscardInput();

        protected abstract void CloseStream();

        /// <summary>
        /// A failure raises OnError, leaves the link Disconnected and is thrown on to the caller.
        /// </summary>
        public void Open()
        {
            lock (_sync)
            {
                _status = ChanelStatus.Connecting;
                if (OnConnecting != null) OnConnecting(this, EventArgs.Empty);
                try
                {
                    _stream = OpenStream();
                    _stream.ReadTimeout = ReadTimeout;
                    _stream.WriteTimeout = WriteTimeout;
                }
                catch (Exception e)
                {
                    _status = ChanelStatus.Disconnected;
                    CloseStream();
                    if (OnError != null) OnError(this, e);
                    throw;
                }
                _pending.Clear();
                _status = ChanelStatus.Connected;
            }
            if (OnOpen != null) OnOpen(this, EventArgs.Empty);
        }

        public void Close()
        {
            lock (_sync)
            {
                if (_status == ChanelStatus.Disconnected) return;
                _status = ChanelStatus.Disconnected;
                CloseStream();
                _stream = null;
            }
            if (OnClose != null) OnClose(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Close();
        }
        #endregion

        #region Talk
        public void SendCommand(DataPack pack)
        {
            lock (_sync)
            {
                if (_status != ChanelStatus.Connected)
                    throw new InvalidOperationException("The link to the monitor is closed.");
                List<string> reply = null;
                for (int i = 0; i < Math.Max(1, CountRepeate) && reply == null; i++)
                {
                    try
                    {
                        DiscardInput();
                        _pending.Clear();
                        var query = Encoding.ASCII.GetBytes(pack.Query + "\r\n");
                        _stream.Write(query, 0, query.Length);
                        if (OnSended != null) OnSended(this, pack);
                        reply = ReadBlock();
                    }
                    // A read that timed out, a lost or closed link (InvalidOperationException
                    // covers ObjectDisposedException): the attempt failed.
                    catch (Exception e) when (e is IOException || e is TimeoutException || e is InvalidOperationException)
                    {
                        if (OnTimeout != null) OnTimeout(this, e);
                    }
                }
                if (reply == null)
                {
                    if (OnNotReply != null) OnNotReply(this, EventArgs.Empty);
                    Close();
                    return;
                }
                if (pack.TypeCommand == ReplyType.File || pack.TypeCommand == ReplyType.History)
                {
                    pack.Reply = reply;
                    if (OnReceivedBlock != null) OnReceivedBlock(this, pack);
                }
                else
                    pack.Reply = reply.Count > 0 ? reply[0] : "";
                if (OnReceived != null) OnReceived(this, pack);
            }
        }

        /// <summary>
        /// Reads lines up to the empty one that closes a reply; the stream's ReadTimeout bounds each
        /// wait, and a closed stream counts as no reply.
        /// </summary>
        private List<string> ReadBlock()
        {
            var lines = new List<string>();
            while (true)
            {
                var text = _pending.ToString();
                var end = text.IndexOf("\r\n", StringComparison.Ordinal);
                if (end >= 0)
                {
                    _pending.Remove(0, end + 2);
                    if (end == 0) return lines;
                    lines.Add(text.Substring(0, end));
                    continue;
                }
                var count = _stream.Read(_buffer, 0, _buffer.Length);
                if (count == 0)
                    throw new IOException("The monitor closed the link.");
                _pending.Append(Encoding.ASCII.GetString(_buffer, 0, count));
            }
        }
        #endregion
    }
}
