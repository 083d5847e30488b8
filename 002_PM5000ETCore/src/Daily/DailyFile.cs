/*
 * Collects the device's daily event log. While refreshing is on, a one-shot timer sends an "m"
 * file read every Period milliseconds. The lines of each file-type reply are queued, appended to a
 * per-day log under the application data folder, and signalled to a background worker. The worker
 * dequeues the lines, builds events through AbstractDailyEvent.NewInstance with the shared _dsett
 * settings, and raises OnGetData on its own thread. Commands updates those settings through the
 * mask and interval properties, so lines parsed after a change use the new values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PM5000ET.Core.Daily.EventFactory;
using PM5000ET.Core.Interfaces;
using Timer = System.Timers.Timer;

namespace PM5000ET.Core.Daily
{
    public class DailyFile : IDisposable
    {
        private IChanel _channel;
        private uint _period = 1000;
        private Queue<string> _queue;
        private Timer _refreshTimer;
        private BackgroundWorker _parseEventWorker;
        public event Action<object, AbstractDailyEvent> OnGetData;
        private MDataEventSettings _dsett;
        /// <summary>
        /// Signalled after each reply is queued and on Dispose, so the parse loop wakes without
        /// waiting out its timeout.
        /// </summary>
        private readonly AutoResetEvent _are = new AutoResetEvent(false);
        private volatile bool _disposed;
        #region Ctor's
        public DailyFile(IChanel channel)
        {
            Channel = channel;
            Channel.OnReceived += ReceivedData;
            // The defaults enable all eight detector bits and every mask bit until the device's
            // own values arrive.
            _dsett = new MDataEventSettings()
                {
                    FloatBufferLenght = 10,
                    DetectorsEnabled = 255,
                    GammaMask = ushort.MaxValue,
                    NeutroneMask = ushort.MaxValue,
                    IntervalTime = 200,
                    FloatBufferGamma = new List<double[]>(),
                    FloatBufferNeutrone = new List<double[]>()
                };

            _queue = new Queue<string>();
            _parseEventWorker = new BackgroundWorker();
            _parseEventWorker.DoWork+=ProcessDailyParse;
            _parseEventWorker.RunWorkerAsync();
        }


        private void Refresh(object sender, System.Timers.ElapsedEventArgs e)
        {
            Channel.SendCommand(new DataPack("m",ReplyType.File, CommandMode.Read));
            Console.WriteLine("Refresh M");
            try
            {
                // The timer is one-shot and restarted after each request; Start throws once
                // StopRefreshing has disposed and dropped it.
                _refreshTimer.Start();
            }catch{}
        }
        private void ReceivedData(object sender, DataPack dataPack)
        {
            if (dataPack.TypeCommand != ReplyType.File) return;
            var lst = dataPack.Reply as List<string>;
            if(lst == null) return;

            // Every reply is queued for event parsing, the first after StartRefreshing (the day's
            // backlog) included.
            lock (_queue)
                lst.ForEach(x =>
                    {
                            _queue.Enqueue(x);
                    });
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "//" + Application.ProductName;
            if(!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            // LogFileName is evaluated for each reply, so lines go to the file named for the day
            // they were received.
            File.AppendAllLines(dir + "//" + LogFileName, lst);
            _are.Set();
        }
        #endregion


        /// <summary>
        /// Read only in StartRefreshing, so a change takes effect at the next start;
        /// System.Timers.Timer rejects an interval of zero.
        /// </summary>
        public uint Period
        {
            get
            {
                return _period;
            }
            set { _period = value; }
        }

        public string LogFileName
        {
            get { return String.Format("Log_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd")); }
        }

        public IChanel Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        public ushort GAlgoritm
        {
            get { return _dsett.GammaMask; }
            set { _dsett.GammaMask = value; }
        }

        public ushort NAlgoritm
        {
            get { return _dsett.NeutroneMask; }
            set { _dsett.NeutroneMask = value; }
        }

        public int ScanSampleInterval
        {
            get { return _dsett.IntervalTime; }
            set {
                _dsett.IntervalTime = value; }
        }

        public byte DetectorsMask
        {
            get { return _dsett.DetectorsEnabled; }
            set { _dsett.DetectorsEnabled = value; }
        }


        public void StartRefreshing()
        {
            if (_refreshTimer != null && _refreshTimer.Enabled) return;
            _refreshTimer = new Timer { AutoReset = false };
            _refreshTimer.Elapsed+=Refresh;
            _refreshTimer.Interval = Period;
            _refreshTimer.Start();
        }

        public void StopRefreshing()
        {
            // Enabled is false while Refresh runs, so only the timer's presence is checked.
            if(_refreshTimer != null)
            {
                _refreshTimer.Stop();
                _refreshTimer.Dispose();
                _refreshTimer = null;
            }
        }

        /// <summary>
        /// Takes lines from the queue under its lock. When the queue is empty it waits up to 5
        /// seconds on _are, so _disposed is checked again regularly. Lines that NewInstance cannot
        /// parse or that carry no known event code are dropped, and exceptions from handlers are
        /// swallowed.
        /// </summary>
        private void ProcessDailyParse(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            while (!_disposed)
            {
                string str;
                lock (_queue)
                    str = _queue.Any() ? _queue.Dequeue() : null;
                if (str == null)
                {
                    _are.WaitOne(5000);
                    continue;
                }
                try
                {
                    var dEvent = AbstractDailyEvent.NewInstance(str, _dsett);
                    if (dEvent != null && OnGetData != null)
                        OnGetData(this, dEvent);
                }
                catch(Exception){}
            }
        }

        /// <summary>
        /// Setting _disposed and signalling _are is what ends the parse loop; disposing the worker
        /// alone would not stop it.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            _are.Set();
            if(_parseEventWorker != null)
                _parseEventWorker.Dispose();
            if(_refreshTimer != null)
                _refreshTimer.Dispose();
            if(_channel != null)
                _channel.OnReceived-=ReceivedData;
        }
    }
}
