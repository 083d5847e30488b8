/*
 * Drives one device component over a channel. The constructor loads its command table from XML,
 * hooks each row's value so that edits mark the row modified, and reads every readable row if the
 * channel is connected. Reads, writes and executes go out as text queries of the form
 * "Num,G|S,address[,argument]". Replies come back through the channel's OnReceived event into
 * ReceiveFromChannel, which updates the matching row's value and error flag. Static members run
 * device-wide commands on address 0, probe detector addresses and unpack firmware, and they share
 * the static _cmd and _daily fields, so GetDailyFile must be called before Synchronize or before
 * replies to the P68, P32 and P33 reads arrive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Interfaces;
using PM5000ET.Core.Types;

namespace PM5000ET.Core
{
    public class Commands: CommandSet
    {
        #region Fields
        private IChanel _channel;       
        private byte _address;
        private bool _readError;
        private int _countRead;
        /// <summary>
        /// FindDetectors fills this with each probed address from 0 to 7 whose reply was not "Er";
        /// each search replaces the list with a new one.
        /// </summary>
        public static List<byte> _detectors;

        /// <summary>
        /// The query most recently sent by ExecuteCommand; StReceived acts only on a reply whose
        /// Query equals it.
        /// </summary>
        private static string _cmd;
        /// <summary>
        /// Set by GetDailyFile. StReceived writes the scan interval and algorithm masks into it,
        /// and Synchronize sends through its channel.
        /// </summary>
        private static DailyFile _daily;
        #endregion
        #region Algoritms
        /// <summary>
        /// Native zlib inflate: it fills outbuf from inbuf and reports the unpacked length through
        /// col; UnpackFirmware treats a negative return as failure.
        /// </summary>
        [DllImport("zlib/zlib64.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 uncompress(Byte[] outbuf, out Int32 col, Byte[] inbuf, Int32 size);
        #endregion

        public string NameComponent { get; set; }
        public ECategory Category { get; set; }
        #region Public's methods
        /// <summary>
        /// Sends a write query for each row that has changed since the last AcceptChanges and
        /// allows writing; a send that throws is skipped and the loop goes on. Rows return to
        /// Unchanged only when ReceiveFromChannel sees an "Ok" or "Proc" reply, so a row that got
        /// no reply still counts as a change on the next call.
        /// </summary>
        public void WriteAll()
        {
            if (Channel == null)
                throw new DataException("A channel hasn't been set.");
            // A call with nothing modified is treated as an error, not a no-op.
            if (!HasChanges())
                throw new DataException("No changes detected.");
            var changes = GetChanges() as CommandSet;
            var writeRows = (from x in changes.ListCommands where x.Write select x);
            foreach (var writeRow in writeRows)
            {
                try
                {
                    Channel.SendCommand(GetWriteCommand(writeRow));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Sends a get query for every readable row, and the values arrive later through
        /// ReceiveFromChannel. ReadError is cleared first and set if a send throws; UpdateParameter
        /// also sets it on an error reply or an unreadable value.
        /// </summary>
        public void ReadAll()
        {
            if (Channel == null)
                throw new DataException("A channel hasn't been set.");
            _readError = false;
            _countRead = ListCommands.Count;
            var readRows = (from x in ListCommands where x.Read select x);
            foreach (var rowCmd in readRows)
            {
                var dp = GetReadCommand(rowCmd);
                try
                {
                    Channel.SendCommand(dp);
                }
                catch
                {
                    _readError = true;
                }
            }
        }
        /// <summary>
        /// Sends an execute query ("Num,S,address", with no argument); unlike WriteAll, a send
        /// failure reaches the caller.
        /// </summary>
        public void Execute(ListCommandsRow command)
        {
            if (Channel == null)
                throw new DataException("A channel hasn't been set.");            
            var dp = GetExecCommand(command);
            Channel.SendCommand(dp);
        }        
        #endregion
        #region Constructors

        private object sync = new object();
        /// <summary>
        /// Order matters here. AcceptChanges makes every loaded row Unchanged, which
        /// val_PropertyChanged needs before it marks a row modified, and the first ReadAll runs
        /// only after the value handlers are attached.
        /// </summary>
        public Commands(string filename, byte addr, string name,IChanel channel)
        {
            Address = addr;
            NameComponent = name;
            Channel = channel;
            ReadXml(filename);
            AcceptChanges();
            foreach (var row in ListCommands)
            {
                if (!row.IsValueNull())
                {
                    // Every non-null value must implement ICustomType; RowTag links the value back
                    // to its row for the change handler.
                    var icVal = (ICustomType) row.Value;
                    icVal.RowTag = row;
                    icVal.PropertyChanged += val_PropertyChanged;
                }
            }
            if (channel != null && channel.Status == ChanelStatus.Connected)
                ReadAll();
        }
        /// <summary>
        /// Only an Unchanged row is marked Modified, so repeated edits before a write add up to one
        /// pending change; IsModified reflects the same state on the value itself.
        /// </summary>
        void val_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var row = (((ICustomType)sender).RowTag as DataRow);
            if (row != null && row.RowState == DataRowState.Unchanged)
            {
                row.SetModified();
                ((ICustomType)sender).IsModified = true;
            }
        }
        #region detectors search
        /// <summary>
        /// Clears the list and sends P41 get queries for addresses 0 to 7. ChOnOnReceived handles
        /// the replies asynchronously, so the list may still be filling when this returns.
        /// </summary>
        public static void FindDetectors(IChanel ch)
        {
            _detectors = new List<byte>();
            ch.OnReceived += ChOnOnReceived;
            for (int i = 0; i < 8; i++)
                ch.SendCommand(new DataPack(string.Format("P41,G,{0}",i), ReplyType.Single, CommandMode.Read));
        }

        private static void ChOnOnReceived(object sender, DataPack pack)
        {
            // Ignores everything except single-reply reads; a non-error reply to a P41 probe adds
            // its address.
            if (pack.TypeCommand != ReplyType.Single) return;
            if (pack.Mode != CommandMode.Read) return;
            var args = pack.Query.Split(',');
            var address = byte.Parse(args[2]);
            if (args[0] != "P41") return;
            // The handler detaches on the probe reply for address 7, so a lost reply for 7 leaves
            // it attached.
            if (address == 7)
                ((IChanel)sender).OnReceived -= ChOnOnReceived;
            if (pack.Reply.Equals("Er")) return;
            _detectors.Add(address);
        }
        #endregion

        public Commands()
        {
        }
        #endregion

        /// <summary>
        /// Setting a channel disposes the previous one, so this object owns the channel it holds;
        /// replies on the new channel are routed to ReceiveFromChannel.
        /// </summary>
        public IChanel Channel
        {
            get { return _channel; }
            set
            {
                if(_channel!=null)
                    _channel.Dispose();
                _channel = value;
                if (_channel != null)
                    _channel.OnReceived += ReceiveFromChannel;                
            }
        }

        /// <summary>
        /// Runs under sync so that replies handled at the same time do not update rows together.
        /// Read replies go to UpdateParameter. If it returns no row (other address, unknown number,
        /// other mode) or throws, GetCommand looks for a write or execute reply to this address.
        /// "Ok" or "Proc" clears the error and accepts the row's change; "Err" or "Er" flags the
        /// row and leaves the change pending.
        /// </summary>
        private void ReceiveFromChannel(object sender, DataPack dataPack)
        {
            lock (sync)
            {
                try
                {
                    if (UpdateParameter(dataPack) != null)
                        return;
                }catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                }                               
                var row = GetCommand(dataPack);
                if(row == null)
                    return;
                //Update row
                switch (dataPack.Reply.ToString())
                {
                    case "Ok":
                    case "Proc":
                        row.Error = false;
                        ((ICustomType) row.Value).IsModified = false;
                        row.AcceptChanges();
                                break;
                    case "Err":
                    case "Er":
                            row.Error = true;
                                break;
                }
            }
        }


        public byte Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public bool ReadError
        {
            get { return _readError; }
            set { _readError = value; }
        }

        #region Privates methods
        /// <summary>
        /// Builds "Num,S,address,argument" from the value's GetArgument; for example, Num "P20" at
        /// address 3 with argument "5" gives "P20,S,3,5". A value that fails Verify throws
        /// ArgumentException. The row's ReplyType text is parsed case-insensitively into the enum.
        /// </summary>
        private DataPack GetWriteCommand(ListCommandsRow row)
        {
            if (!row.Write)
                throw new DataException("Command can not be writen");
            string query = null;
            if (((ICustomType) row.Value).Verify())
            {
                query = string.Format("{0},S,{1},{2}", row.Num, Address, ((ICustomType) row.Value).GetArgument());
            }
            else
                throw new ArgumentException();
            var typecomm = (ReplyType)Enum.Parse(typeof(ReplyType), row.ReplyType, true);
            return new DataPack(query, typecomm, CommandMode.Write);
        }
        /// <summary>
        /// Read query "Num,G,address"; UpdateParameter later matches the reply by splitting this
        /// same query on commas.
        /// </summary>
        private DataPack GetReadCommand(ListCommandsRow row)
        {
            if(!row.Read)
                throw new DataException("Command can not be read");
            string query = string.Format("{0},G,{1}", row.Num, Address); 
            var typecomm = (ReplyType)Enum.Parse(typeof(ReplyType), row.ReplyType, true);
            return new DataPack(query, typecomm, CommandMode.Read);
        }
        private DataPack GetExecCommand(ListCommandsRow row)
        {
            string query = string.Format("{0},S,{1}", row.Num, Address);
            var typecomm = (ReplyType)Enum.Parse(typeof(ReplyType), row.ReplyType, true);
            return new DataPack(query, typecomm, CommandMode.Exec);            
        }

        /// <summary>
        /// Handles single-reply read answers. Field 2 of the echoed query must equal Address and
        /// field 0 must name a row. An error reply flags the row; otherwise the value is set from
        /// the text after '#'. In both cases the row is accepted, so a read also drops an unwritten
        /// pending change from the row state.
        /// </summary>
        private ListCommandsRow UpdateParameter(DataPack dp)
        {
            if(dp.TypeCommand != ReplyType.Single) return null;
            if(dp.Mode != CommandMode.Read) return null;
            var cmd = dp.Query.Split(new char[] {','});             
            var address = Int32.Parse(cmd[2]);

            if(address != Address) return null;
            var row = ListCommands.FindByNum(cmd[0]);
            if (row == null) return null;
            var reply = dp.Reply.ToString();
            if(reply == "Er" || reply == "Err")
            {
                _readError = true;
                row.Error = true;
                row.AcceptChanges();
                return row;
            }
            // A value reply has the form "text#value"; only the part after the first '#' is used.
            // A reply with no value, or one the type cannot read, flags the row as refused.
            var param = reply.Split(new char[] {'#'});
            try
            {
                ((ICustomType) row.Value).SetValue(param[1]);
                row.Error = false;
            }
            catch (Exception)
            {
                _readError = true;
                row.Error = true;
            }
            ((ICustomType) row.Value).IsModified = false;
            row.AcceptChanges();
            return row;
        }

        /// <summary>
        /// Matches replies to writes and executes (any mode except Read) for this address, using
        /// the row number in field 0.
        /// </summary>
        private ListCommandsRow GetCommand(DataPack dp)
        {
            if(dp.TypeCommand != ReplyType.Single) return null;
            if(dp.Mode == CommandMode.Read) return null;
            var cmd = dp.Query.Split(new char[] {','});
            var address = Int32.Parse(cmd[2]);
            if(address != Address) return null;
            return ListCommands.FindByNum(cmd[0]);
        }
        #endregion
        #region Static commands
        /// <summary>
        /// Subscribes the one-shot handlers, stores the query in _cmd and sends it as an execute;
        /// whichever of StReceived or StError fires first unhooks both.
        /// </summary>
        private static void ExecuteCommand(IChanel ch, string comm)
        {
            ch.OnReceived += StReceived;
            ch.OnError += StError;
            _cmd = comm;
            ch.SendCommand(new DataPack(comm, ReplyType.Single, CommandMode.Exec));
        }

        private static void StError(object sender, Exception exception)
        {
            ((IChanel) sender).OnReceived-=StReceived;
            ((IChanel)sender).OnError-= StError;
        }

        /// <summary>
        /// Handles the first reply after ExecuteCommand, whatever that reply is. Replies to the
        /// P68, P32 and P33 queries carry "text#value" and fill the daily settings. For any other
        /// matching query, a reply other than "Ok" throws from inside this event handler.
        /// </summary>
        private static void StReceived(object sender, DataPack dataPack)
        {
            ((IChanel)sender).OnReceived -= StReceived;
            ((IChanel)sender).OnError -= StError;
            if (dataPack.Query == _cmd && _cmd.Contains("P68"))
            {
                _daily.ScanSampleInterval = Int32.Parse(dataPack.Reply.ToString().Split('#')[1]);
                return;
            }
            if (dataPack.Query == _cmd && _cmd.Contains("P32"))
            {
                _daily.GAlgoritm = UInt16.Parse(dataPack.Reply.ToString().Split('#')[1]);
                return;
            }
            if (dataPack.Query == _cmd && _cmd.Contains("P33"))
            {
                _daily.NAlgoritm = UInt16.Parse(dataPack.Reply.ToString().Split('#')[1]);
                return;
            }
            if (dataPack.Query == _cmd)
                if (dataPack.Reply.ToString() != "Ok")
                    throw new Exception("Error");
            
        }

        /// <summary>
        /// Sets the device clock to local time, formatted as day.month.year.hour.minute.second with
        /// the invariant culture.
        /// </summary>
        public static void Synchronize()
        {
            var cmd = String.Format("P12,S,0,{0}",DateTime.Now.ToString("dd.MM.yyyy.HH.mm.ss", System.Globalization.CultureInfo.InvariantCulture));
            ExecuteCommand(_daily.Channel, cmd);            
        }
        public static void StartDetectorsTest(IChanel ch)
        {
            ExecuteCommand(ch, "P13,S,0,1");
        }
        public static void StartFalseAlarmTest(IChanel ch)
        {
            ExecuteCommand(ch, "P14,S,0,1");
        }
        public static void StopFalseAlarmTest(IChanel ch)
        {
            ExecuteCommand(ch, "P14,S,0,0");
        }
        public static void LongDwellMode(IChanel ch)
        {
            ExecuteCommand(ch, "P400,S,0,1");
        }
        public static void DetectionInMovingMode(IChanel ch)
        {
            ExecuteCommand(ch, "P400,S,0,2");
        }
        public static void NormalMode(IChanel ch)
        {
            ExecuteCommand(ch, "P400,S,0,0");
        } 
        public static void LongDwellMeasurement(IChanel ch)
        {
            ExecuteCommand(ch, "P403,S,0,1");
        }
        public static void LongDwellBackground(IChanel ch)
        {
            ExecuteCommand(ch, "P401,S,0,1");
        }
        public static void LongDwellHalt(IChanel ch)
        {
            ExecuteCommand(ch, "P415,S,0,1");
        }
        public static void GreenLightOn(IChanel ch)
        {
            ExecuteCommand(ch, "P151,S,0,1");
        }
        public static void InitMemory(IChanel ch)
        {
            ExecuteCommand(ch, "P300,0,0");
        }
        public static void StartDetTest(IChanel ch)
        {
            ExecuteCommand(ch, "P13,S,0,1");
        }
        #endregion
        #region Firmware commands
        /// <summary>
        /// Inflates the file (up to 1,000,000 bytes) as ASCII and splits it into non-empty CRLF
        /// lines. A line containing '@' starts a group keyed by that line, the lines after it join
        /// that group, and a repeated header throws. Each group yields its header, then its lines
        /// joined with a space after each (lines "AB" and "CD" give "AB CD "), cut into
        /// 48-character slices with the last character of each dropped.
        /// </summary>
        public static IEnumerable<string> UnpackFirmware(string filename)
        {
            var packed = File.ReadAllBytes(filename);
            var buffer = new byte[1000000];
            int bufferLength = buffer.Length;

            if (uncompress(buffer, out bufferLength, packed, packed.Length) < 0)
                throw new ArgumentException("Invalid file format");
            var unpacked = new byte[bufferLength];
            Array.Copy(buffer,unpacked,bufferLength);
            var unpackedString = Encoding.ASCII.GetString(unpacked);
            var sarr = new[] {"\r\n"};
            var strs = unpackedString.Split(sarr, StringSplitOptions.RemoveEmptyEntries).ToList();
            var detectors = new Dictionary<string, List<string>>();
            string current = "";
            foreach (var s in strs)
            {
                if(s.Contains("@"))
                {
                    detectors.Add(s, new List<string>());
                    current = s;
                }
                else
                {
                    detectors[current].Add(s);
                }
            }
            var ret = new List<string>();
            foreach (var item in detectors)
            {
                ret.Add(item.Key);
                var fullstring = item.Value.Aggregate("", (current1, s) => current1 + s + " ");
                while (fullstring.Length > 0)
                {
                    var str = fullstring.Substring(0, 48);
                    str = str.Remove(47);
                    ret.Add(str);
                    fullstring = fullstring.Remove(0, 48);
                }
            }
            return ret;
        }

        public static void WriteFirmwareBuffer(IChanel channel, IEnumerable<string> buffer)
        {
            foreach (var s in buffer)
            {
                // Each chunk is a separate P301 command that waits for its reply; a refused chunk
                // throws and stops the write.
                ExecuteCommand(channel, String.Format("P301,S,0,{0}", s));
            }
        }

        /// <summary>
        /// Accepts only addresses 0 to 7, the same range FindDetectors probes.
        /// </summary>
        public static void StartDetectorRewriting(IChanel ch, byte addr)
        {
            if(addr > 7)
                throw new ArgumentOutOfRangeException();
            ExecuteCommand(ch, String.Format("P302,0,{0}",addr));
        }
        public static void ClearFlashMemoryBuffer(IChanel ch)
        {
            ExecuteCommand(ch, "P303,0,0");
        }
        #endregion
        #region Daily commands
        /// <summary>
        /// Disposes any earlier daily file and stores the new one in _daily for the static reply
        /// handler, then requests its scan interval and algorithm masks.
        /// </summary>
        public static DailyFile GetDailyFile(IChanel ch)
        {
            if(_daily != null)
                _daily.Dispose();
            _daily = new DailyFile(ch);
            RefreshDailyEnvironment(ch);
            return _daily;
        }
        public static void RefreshDailyEnvironment(IChanel ch)
        {
            // The three reads share the _cmd slot; each reply arrives before the next read is sent,
            // so each is matched and applied.
            ExecuteCommand(ch,"P68,G,0");
                ExecuteCommand(ch, "P32,G,0");
                ExecuteCommand(ch, "P33,G,0");
        }
        #endregion
    }
}
