// Stand-in for the PM5000 radiation portal monitor, a device that cannot be had here. It plays the
// monitor on a TCP port of this machine, in the wire format of PM5000ET.Core.Chanels.StreamChanel:
// one query line in, one reply block (lines, then an empty line) out. It keeps real state: its
// detectors, a parameter store, its mode and tests, the daily lines it makes as time passes, and a
// history of what happened to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MonitorStandIn
{
    public class MonitorServer : IDisposable
    {
        #region Status word bits, as StatusViewModel decodes them
        public const uint LongDwellBit = 1u << 26, DetectorTestBit = 1u << 28, FalseTestBit = 1u << 29,
            DetInMovBit = 1u << 30, RewriteBit = 1u << 31, OccupancyBit = 1u << 25, TrafficLightBit = 1u << 27;
        /// <summary>
        /// The working mode's bits; a test or rewrite clears them, as the monitor is in one mode at a time.
        /// </summary>
        private const uint ModeBits = LongDwellBit | DetInMovBit;
        #endregion

        #region Fields
        private readonly object _sync = new object();
        private readonly TcpListener _listener;
        private readonly HashSet<byte> _detectors = new HashSet<byte> { 0, 1, 4, 5 };
        /// <summary>
        /// Parameter values as the wire carries them, by number, kept per address from these
        /// defaults; the detector parameters answer only for the detectors present.
        /// </summary>
        private readonly Dictionary<string, string> _defaults = new Dictionary<string, string>
        {
            {"P68", "200"}, {"P32", "3135"}, {"P33", "3135"}, {"P34", "51"}, {"P10", "274"},
            {"P20", "5.0"}, {"P21", "60"}, {"P25", "4.0"}, {"P26", "60"}, {"P150", "1"}, {"P152", "5"},
            {"P50", "192.168.1.100"}, {"P51", "255.255.255.0"}, {"P52", "4000"}, {"P53", "5"},
            {"P55", "192.168.1.101"}, {"P56", "255.255.255.0"}, {"P60", "192.168.1.200"}, {"P61", "5000"},
            {"P62", "0"}, {"P70", "1"}, {"P71", "10"}, {"P80", "0"}, {"P81", "192.168.1.150"}, {"P82", "Lane"},
            {"P41", "259"}, {"P43", "900"}, {"P44", "100"}, {"P90", "60"}, {"P91", "5"},
            {"P410", "300"}, {"P411", "120"}, {"P412", "3.0"}
        };
        private readonly HashSet<string> _detectorParameters = new HashSet<string> { "P41", "P43", "P44" };
        private readonly Dictionary<string, string> _store = new Dictionary<string, string>();
        private readonly List<string> _daily = new List<string>();
        private readonly List<string> _history = new List<string>();
        private readonly List<string> _firmware = new List<string>();
        /// <summary>
        /// The generator has a fixed seed, so every run draws the same sequence of counts, speeds
        /// and temperatures. A real monitor measures these values rather than drawing them.
        /// </summary>
        private readonly Random _random = new Random(1);
        private TimeSpan _clockOffset;
        private DateTime _lastStep;
        private uint _status;
        private int _lineNumber, _second, _cars, _testPercent, _fatOcc, _fatG, _fatN;
        private int _ldState, _ldProcess, _ldPercent, _writePercent = -1, _writeAddress;
        private volatile bool _stopped;
        #endregion

        public MonitorServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 4000;
            using (var monitor = new MonitorServer(port))
            {
                monitor.Start();
                Console.WriteLine("Monitor stand-in on 127.0.0.1:{0}; Enter stops it.", port);
                Console.ReadLine();
            }
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public uint Status
        {
            get { lock (_sync) return _status; }
        }

        public void Start()
        {
            _lastStep = DateTime.Now;
            AddHistory(0, 0, 0, 0);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
        }

        private void Accept()
        {
            while (!_stopped)
            {
                try
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// One link: each query line gets its reply block; the first "m" answers the day's lines so
        /// far, every later one those made since.
        /// </summary>
        private void Serve(TcpClient client)
        {
            var sent = 0;
            using (client)
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n" })
            {
                try
                {
                    string query;
                    while (!_stopped && (query = reader.ReadLine()) != null)
                    {
                        foreach (var line in Answer(query, ref sent))
                            writer.WriteLine(line);
                        writer.WriteLine();
                        writer.Flush();
                    }
                }
                catch (IOException) { }
            }
        }

        private List<string> Answer(string query, ref int sent)
        {
            lock (_sync)
            {
                Step();
                if (query == "m")
                {
                    var lines = _daily.Skip(sent).ToList();
                    sent = _daily.Count;
                    return lines;
                }
                var f = query.Split(',');
                if (f[0] == "P500")
                    return _history.Skip(int.Parse(f[3])).Take(16).ToList();
                return new List<string> { Execute(f) };
            }
        }

        /// <summary>
        /// Answers one query as a link would, without a link.
        /// </summary>
        public string Answer(string query)
        {
            var sent = 0;
            return string.Join("\r\n", Answer(query, ref sent));
        }

        #region Commands
        private string Execute(string[] f)
        {
            var num = f[0];
            var set = f.Length > 1 && f[1] == "S";
            var arg = f.Length > 3 ? f[3] : null;
            byte address;
            if (f.Length < 3 || !byte.TryParse(f[2], out address)) return "Er";
            switch (num)
            {
                case "P12":
                    _clockOffset = DateTime.ParseExact(arg, "dd.MM.yyyy.HH.mm.ss", CultureInfo.InvariantCulture) - DateTime.Now;
                    return "Ok";
                case "P13":
                    if ((_status & (DetectorTestBit | FalseTestBit | RewriteBit)) != 0) return "Er";
                    _status = _status & ~ModeBits | DetectorTestBit;
                    _testPercent = 0;
                    return "Ok";
                case "P14":
                    if (arg == "1")
                    {
                        _status = _status & ~ModeBits | FalseTestBit;
                        _fatOcc = _fatG = _fatN = 0;
                    }
                    else
                        _status &= ~FalseTestBit;
                    return "Ok";
                case "P151":
                    _status |= TrafficLightBit;
                    return "Ok";
                case "P400":
                    _status &= ~ModeBits;
                    _status |= arg == "1" ? LongDwellBit : arg == "2" ? DetInMovBit : 0;
                    _ldState = 1;
                    return "Ok";
                case "P401":
                case "P403":
                    if ((_status & LongDwellBit) == 0) return "Er";
                    _ldProcess = num == "P401" ? 1 : 2;
                    _ldPercent = 0;
                    _ldState = 4;
                    return "Ok";
                case "P415":
                    _ldProcess = 0;
                    _ldState = 1;
                    return "Ok";
                case "P300":
                    _firmware.Clear();
                    return "Ok";
                case "P301":
                    _firmware.Add(arg);
                    _status = _status & ~ModeBits | RewriteBit;
                    return "Ok";
                case "P302":
                    if (!_firmware.Any() || !_detectors.Contains(address) || _writePercent >= 0) return "Er";
                    _writeAddress = address;
                    _writePercent = 0;
                    return "Ok";
                case "P303":
                    _firmware.Clear();
                    _status &= ~RewriteBit;
                    return "Ok";
                case "P501":
                    _history.Clear();
                    return "Ok";
            }
            if (!_defaults.ContainsKey(num)) return "Er";
            if (_detectorParameters.Contains(num) && !_detectors.Contains(address))
                return "Er";
            var key = num + "," + address;
            if (!set)
            {
                string value;
                return num + "#" + (_store.TryGetValue(key, out value) ? value : _defaults[num]);
            }
            if (string.IsNullOrEmpty(arg)) return "Er";
            _store[key] = arg;
            return "Ok";
        }

        private string Get(string num)
        {
            string value;
            return _store.TryGetValue(num + ",0", out value) ? value : _defaults[num];
        }
        #endregion

        #region Daily lines
        /// <summary>
        /// Makes the lines of every whole second that has passed since the last step (at most a
        /// minute's worth at once).
        /// </summary>
        private void Step()
        {
            var seconds = (int)(DateTime.Now - _lastStep).TotalSeconds;
            _lastStep = _lastStep.AddSeconds(seconds);
            for (int i = Math.Max(0, seconds - 60); i < seconds; i++)
                Second();
        }

        private void Second()
        {
            _second++;
            var mask = byte.Parse(Get("P34"));
            if (_second % 60 == 1)
            {
                Line("DS", mask.ToString());
                AddHistory(5, 0, 120, 120);
            }
            if (_second % 5 == 0)
                Line("DT", Temperature(0), Temperature(1));
            // Occupancy here follows the clock alone: the last four seconds of every twenty are
            // occupied, with a fixed source added to the counts. A real portal is occupied only
            // while something passes through it.
            var occupied = _second % 20 >= 16;
            var gamma = Readings(120, occupied ? 180 : 0);
            var neutron = Readings(2, occupied ? 1 : 0);
            // This alarm comes from a schedule. In seconds 56–59 of each minute, each gamma
            // reading is at least 120 + 180 = 300, so the sum is at least 1200. That sum is above
            // the threshold of 480 + 5.0 × √480 ≈ 589.5 at the default P20, so those seconds
            // always alarm. A real monitor alarms only on what it measures.
            var alarm = occupied && _second % 60 >= 56 && gamma.Sum() > 4 * 120 + double.Parse(Get("P20"), CultureInfo.InvariantCulture) * Math.Sqrt(4 * 120);
            _status = (_status & ~(OccupancyBit | 0x3FFFu)) | (occupied ? OccupancyBit : 0) | (alarm ? 0x10Fu : 0);
            var code = alarm ? "A" : occupied ? (_second % 20 == 16 ? "S" : "P") : "B";
            Line("G" + code, gamma.Select(Text).ToArray());
            Line("N" + code, neutron.Select(Text).ToArray());
            if (alarm && _second % 60 == 56)
                AddHistory(7, 0, gamma[0], gamma[1]);
            if (_second % 20 == 19)
            {
                _cars++;
                Line("GX", _cars.ToString());
                Line("SP", Text(5 + _random.Next(15)));
                _status &= ~TrafficLightBit;
                if ((_status & FalseTestBit) != 0)
                    Line("FAT", (++_fatOcc).ToString(), _fatG.ToString(), _fatN.ToString());
            }
            if ((_status & DetectorTestBit) != 0)
                DetectorTest();
            if ((_status & LongDwellBit) != 0)
                LongDwell(gamma, neutron);
            if (_writePercent >= 0)
                Rewrite();
        }

        private void DetectorTest()
        {
            _testPercent = Math.Min(100, _testPercent + 25);
            Line("DEt", _testPercent.ToString());
            if (_testPercent < 100) return;
            _status &= ~DetectorTestBit;
            Line("DET", Enumerable.Range(0, 8).Select(a => _detectors.Contains((byte)a) ? "1" : "0").ToArray());
        }

        /// <summary>
        /// Background (calibration) or measurement runs in four steps, then reports its values;
        /// while one runs the state is Halt (4), the one in which LongDwelViewModel offers Halt,
        /// and Ready (1) otherwise.
        /// </summary>
        private void LongDwell(double[] gamma, double[] neutron)
        {
            if (_ldProcess != 0)
                _ldPercent = Math.Min(100, _ldPercent + 25);
            var left = _ldProcess == 0 ? 0 : (100 - _ldPercent) / 25;
            if (_ldPercent == 100 && _ldProcess != 0)
            {
                var code = _ldProcess == 1 ? "C" : "M";
                Line("WG" + code, gamma.Select(Text).ToArray());
                Line("WN" + code, neutron.Select(Text).ToArray());
                _ldState = 1;
                _ldProcess = 0;
            }
            Line("WS", _ldState.ToString(), _ldProcess.ToString(), _ldPercent.ToString(), left.ToString());
        }

        private void Rewrite()
        {
            _writePercent = Math.Min(100, _writePercent + 50);
            Line("WD", _writeAddress.ToString(), _writePercent.ToString(), _writePercent < 100 ? "1" : "0");
            if (_writePercent == 100)
                _writePercent = -1;
        }

        private double[] Readings(double background, double source)
        {
            return Enumerable.Range(0, 4).Select(d => Math.Round(background + source + _random.NextDouble() * Math.Sqrt(background + source) * 2)).ToArray();
        }

        private string Temperature(int sensor)
        {
            return Text(20 + sensor * 3 + _random.Next(3));
        }

        private static string Text(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "number,code,fields...,HH-mm-ss.fff,status,tampers", the day's lines kept for "m".
        /// </summary>
        private void Line(string code, params string[] fields)
        {
            var time = (DateTime.Now + _clockOffset).ToString("HH-mm-ss.fff", CultureInfo.InvariantCulture);
            _daily.Add(string.Join(",", new[] { (++_lineNumber).ToString(), code }.Concat(fields).Concat(new[] { time, _status.ToString(), "0" })));
        }

        /// <summary>
        /// "event,channel,dd.MM.yyyy.HH.mm.ss,v1,v2,v3,v4", as PM5000ET.Core.History reads it.
        /// </summary>
        private void AddHistory(int eventType, int channel, double v1, double v2)
        {
            _history.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:dd.MM.yyyy.HH.mm.ss},{3},{4},0,0",
                eventType, channel, DateTime.Now + _clockOffset, v1, v2));
        }
        #endregion
    }
}
