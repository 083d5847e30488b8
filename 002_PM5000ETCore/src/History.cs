using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PM5000ET.Core.Daily.EventFactory;
using PM5000ET.Core.Interfaces;

namespace PM5000ET.Core
{
    /// <summary>
    /// One record of the monitor's history.
    /// </summary>
    public class HistoryItem
    {
        public DateTime TimeLabel { get; set; }
        public EventType Event { get; set; }
        public TypeChanel Type { get; set; }
        /// <summary>
        /// Detectors 1-4 of the channel.
        /// </summary>
        public double[] Values { get; set; }
    }

    /// <summary>
    /// Reads and clears the monitor's history. The history is read a page at a time:
    /// "P500,G,0,first" answers the records from number "first" on (at most a page), an empty
    /// reply ends it; "P501,S,0,1" clears it and answers "Ok". A record line is
    /// "event,channel,dd.MM.yyyy.HH.mm.ss,v1,v2,v3,v4": the EventType's number, the TypeChanel's
    /// number, the time and the four detector values, e.g. "7,0,14.12.2026.10.15.02,310,120,0,0".
    /// </summary>
    public class History
    {
        #region Fields
        private readonly IChanel _channel;
        private List<HistoryItem> _buffer = new List<HistoryItem>();
        private volatile bool _abort;
        #endregion

        public History(IChanel channel)
        {
            _channel = channel;
        }

        /// <summary>
        /// The records read so far; each read fills a new list.
        /// </summary>
        public List<HistoryItem> Buffer
        {
            get { return _buffer; }
        }

        /// <summary>
        /// Reads the whole history into Buffer; returns when it is read or Abort was called.
        /// </summary>
        public void GetHistory()
        {
            _abort = false;
            var buffer = _buffer = new List<HistoryItem>();
            while (!_abort)
            {
                var pack = new DataPack(string.Format("P500,G,0,{0}", buffer.Count), ReplyType.History, CommandMode.Read);
                _channel.SendCommand(pack);
                var lines = pack.Reply as List<string>;
                if (lines == null)
                    throw new InvalidOperationException("The monitor did not reply.");
                if (lines.Count == 0 || lines[0] == "Er")
                    return;
                lock (buffer)
                    buffer.AddRange(lines.Select(Parse));
            }
        }

        public void DeleteHistory()
        {
            var pack = new DataPack("P501,S,0,1", ReplyType.Single, CommandMode.Exec);
            _channel.SendCommand(pack);
            if (!"Ok".Equals(pack.Reply))
                throw new InvalidOperationException("The monitor refused to clear its history.");
        }

        public void Abort()
        {
            _abort = true;
        }

        private static HistoryItem Parse(string line)
        {
            var f = line.Split(',');
            return new HistoryItem
            {
                Event = (EventType)int.Parse(f[0]),
                Type = (TypeChanel)int.Parse(f[1]),
                TimeLabel = DateTime.ParseExact(f[2], "dd.MM.yyyy.HH.mm.ss", CultureInfo.InvariantCulture),
                Values = f.Skip(3).Take(4).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()
            };
        }
    }
}
