/*
 * Drives a settings page and a live status panel for a monitor device. SettingPageViewModel turns
 * BConfiguration entries into Commands objects bound to one channel, groups them by category for
 * display, and exposes read, write and synchronize commands. The guards on those commands check
 * channel connection, pending changes and the device mode. StatusViewModel listens to a
 * DailyFile's OnGetData event, copies fields from each incoming event into bindable properties,
 * and decodes a 32-bit status word into alarm, mode and other flags. The settings page reads only
 * the Mode of the status view model, and only inside its two write guards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LightMVVM;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000ET.Core;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;
using PM5000ET.Core.Interfaces;
using PM5000RC.Properties;


namespace PM5000RC.ViewModels
{
    /// <summary>
    /// Holds the device's parameter commands and runs reads and writes on them through
    /// RunOperation. The status view model is passed in at construction and is used only to block
    /// writes in certain modes.
    /// </summary>
    public class SettingPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The list built by ImplementConfig. After loading, Items refers to this same list, and
        /// Dispose disposes every entry in it.
        /// </summary>
        private List<Commands> _comm;
        private IEnumerable<Commands> _items;
        private List<Categories> _cats;
        private Commands _selectedSettingMenu;
        private bool _readError;
        private StatusViewModel _status;
        private object _selectedItem;



        public override string DisplayName => Resources.DisplayNameSettings;
        public string Description => "Configurating monitor";

        /// <summary>
        /// Within this class it is only ever cleared, by ResetSelected. Any other value has to come
        /// from outside.
        /// </summary>
        public Commands SelectedSettingMenu
        {
            get { return _selectedSettingMenu; }
            set
            {
                _selectedSettingMenu = value;
                RaisePropertyChanged(() => SelectedSettingMenu);
            }
        }

        public IEnumerable<Commands> Items
        {
            get { return _items; }
            // Rebuilds Cats from scratch on every assignment, in the fixed order General, Network,
            // Alarm, Detector, Camera. A category with no commands gets no group. Commands of any
            // other category stay in Items but appear in no group. A null value leaves Cats empty
            // rather than null.
            set
            {
                _items = value;
                _cats = new List<Categories>();
                if (value != null)
                {
                    IEnumerable<Commands> c = value.Where(x => x.Category == ECategory.General);
                    if (c.Any())
                    {
                        _cats.Add(new Categories(ECategory.General, c));
                    }
                     c = value.Where(x => x.Category == ECategory.Network);
                    if (c.Any())
                    {
                        _cats.Add(new Categories(ECategory.Network, c));
                    }
                     c = value.Where(x => x.Category == ECategory.Alarm);
                    if (c.Any())
                    {
                        _cats.Add(new Categories(ECategory.Alarm, c));
                    }
                     c = value.Where(x => x.Category == ECategory.Detector);
                    if (c.Any())
                    {
                        _cats.Add(new Categories(ECategory.Detector, c));
                    }
                     c = value.Where(x => x.Category == ECategory.Camera);
                    if (c.Any())
                    {
                        _cats.Add(new Categories(ECategory.Camera, c));
                    }
                }
                // Cats has no setter, so its change notice is raised here, where the list is
                // rebuilt.
                RaisePropertyChanged(() => Cats);
                RaisePropertyChanged(() => Items);
            }

        }

      
        /// <summary>
        /// Typed as object. The read and write guards check that it is a Commands, so any other
        /// value, or null, disables ReadSelected and WriteSelected.
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// Each read of this property returns a new DelegateCommand that pairs the action with its
        /// guard method.
        /// </summary>
        public ICommand ReadSelected
        {
            get { return new DelegateCommand( OnReadSelected, OnCanReadSelected); }
        }

        public ICommand ReadAll
        {
            get { return new DelegateCommand( OnReadAll, OnCanReadAll);}
        }

        public ICommand WriteSelected
        {
            get { return new DelegateCommand( OnWriteSelected, OnCanWriteSelected); }
        }

        public ICommand WriteAll
        {
            get { return new DelegateCommand( OnWriteAll, OnCanWriteAll);}
        }

        public ICommand ResetSelected
        {
            // Has no can-execute guard, so it can always run.
            get { return new DelegateCommand(OnResetSelected); }
        }

        public ICommand Synchronize
        {
            get { return new DelegateCommand(OnSynchronize, OnCanSynchronize); }
        }

        /// <summary>
        /// Uses the same rule as OnCanReadAll. An empty or null Items gives false. The null check
        /// on every Channel runs before any Status is read, because All stops at the first failure.
        /// </summary>
        private bool OnCanSynchronize()
        {
            if (Items != null && Items.Any())
            {
                if (Items.All(x => x.Channel!=null) && Items.All(x => x.Channel.Status == ChanelStatus.Connected))
                    return true;
            }
            return false;
        }

        private void OnSynchronize()
        {
            RunOperation(() =>
            {
                // Sets the operation label inside the delegate and then calls the static
                // Synchronize on PM5000ET.Core.Commands. No single command is used.
                CurrentOperation = "Synchronize";
                PM5000ET.Core.Commands.Synchronize();
            });
        }

        private void OnResetSelected()
        {
            // Clears both the menu and the item selection, which also disables the selected-item
            // read and write guards.
            SelectedSettingMenu = null;
            SelectedItem = null;
        }

        public List<Categories> Cats
        {
            get { return _cats; }
        }

        public bool ReadError
        {
            get { return _readError; }
            set
            {
                _readError = value;
                RaisePropertyChanged(() => ReadError);
            }
        }

        public List<Commands> Comm
        {
            get { return _comm; }
            set
            {
                _comm = value;
                RaisePropertyChanged(() => Comm);
            }
        }

        private bool OnCanWriteSelected()
        {
            // Writing needs a connected channel and pending changes. It is also refused while the
            // monitor is in DetectorTest, FalseTest or DetectorsRewrite mode. With no status view
            // model, the mode is not checked.
            return SelectedItem is Commands && ((Commands)SelectedItem).Channel.Status == ChanelStatus.Connected && ((Commands)SelectedItem).HasChanges() && (_status==null || (_status.Mode!=BMode.DetectorTest && _status.Mode!=BMode.FalseTest && _status.Mode != BMode.DetectorsRewrite));
        }

        /// <summary>
        /// A failed write is caught and logged under the component name, so the exception never
        /// reaches RunOperation.
        /// </summary>
        private void OnWriteSelected()
        {
            RunOperation(() =>
            {
                try
                {
                    ((Commands)SelectedItem).WriteAll();
                }
                catch (Exception exception)
                {
                    AddToLogFile(((Commands)SelectedItem).NameComponent, exception.Message);
                }
            });
        }

        private bool OnCanWriteAll()
        {
            if (Items != null && Items.Any())
            {
                if (Items.All(x =>x.Channel!=null) && Items.All(x => x.Channel.Status == ChanelStatus.Connected) && Items.Any(x => x.HasChanges() ))
                {
                    // These are the same mode restrictions as for a single write. The other checks
                    // require every channel to be connected and at least one command to have changes.
                    return _status == null || (_status.Mode != BMode.DetectorTest && _status.Mode != BMode.FalseTest && _status.Mode != BMode.DetectorsRewrite);
                }
            }
            return false;
        }

        private void OnWriteAll()
        {
            RunOperation(() =>
            {
                // Each command is written in its own try block. A failure in one is logged under
                // that command's name and the loop moves on to the next.
                CurrentOperation = Resources.SettingPageViewModel_OnWriteAll_Writing_parameters___;
                foreach (var command in Items)
                {
                    try
                    {
                        command.WriteAll();
                    }
                    catch (Exception exception)
                    {
                        AddToLogFile(command.NameComponent, exception.Message);
                    }
                }
            }, () => AddToLogFile("", Resources.SettingPageViewModel_OnWriteAll_Write_all_completed_successfully_));
        }

        /// <summary>
        /// Reading needs at least one command, and every command must have a non-null channel that
        /// is Connected. Pending changes do not matter here.
        /// </summary>
        private bool OnCanReadAll()
        {
            if (Items != null && Items.Any())
            {
                if (Items.All(x => x.Channel != null) && Items.All(x => x.Channel.Status == ChanelStatus.Connected))
                    return true;
            }
            return false;
        }

       

        private void OnReadAll()
        {
            RunOperation(() =>
            {
                CurrentOperation = Resources.SettingPageViewModel_OnReadAll_Reading_parameters___;
                // Unlike the write loop, there is no try block here. Any failure is reported
                // afterwards through each command's ReadError flag.
                foreach (var command in Items)
                {
                    command.ReadAll();
                }
            }, () => ReadError = Items.Any(x => x.ReadError));
        }

        private bool OnCanReadSelected()
        {
            // The "is Commands" test already excludes null, so the first check is extra. The
            // channel must be Connected, but pending changes are not required.
            return SelectedItem != null && SelectedItem is Commands && ((Commands)SelectedItem).Channel.Status == ChanelStatus.Connected;
        }

        private void OnReadSelected()
        {
            // No exception handling wraps this single read, unlike OnWriteSelected.
            RunOperation(()=> ((Commands)SelectedItem).ReadAll());
        }


        /// <summary>
        /// Starts a fresh list on every call. An entry whose Commands constructor throws is logged
        /// as a warning and left out. A missing file gets its own message with the filename, and
        /// any other exception is logged with its text. Assigning Items at the end rebuilds Cats
        /// and raises the change notices.
        /// </summary>
        public void ImplementConfig(IEnumerable<BConfiguration> config, IChanel channel)
        {
            Comm= new List<Commands>();
            foreach (BConfiguration bConfiguration in config)
            {
                try
                {
                    Comm.Add(new Commands(bConfiguration.Filename, bConfiguration.Address, bConfiguration.Name,channel) { Category = bConfiguration.Category });
                }
                catch (System.IO.FileNotFoundException)
                {
                    AddToLogFile(Resources.SettingPageViewModel_ImplementConfig_WARNING, string.Format(Resources.SettingPageViewModel_ImplementConfig_File__0__is_not_found, bConfiguration.Filename));
                }
                catch (Exception e)
                {
                    AddToLogFile(Resources.SettingPageViewModel_ImplementConfig_WARNING, String.Format(Resources.SettingPageViewModel_ImplementConfig_File__0_____1_, bConfiguration.Filename, e));
                }
            }
            Items = Comm;
        }

        /// <summary>
        /// Stores the status view model before loading, so the write guards can see it. The
        /// operation label is set before ImplementConfig runs.
        /// </summary>
        public SettingPageViewModel(BaseViewModel parent, IChanel channel, IEnumerable<BConfiguration> config ,StatusViewModel status) : base(parent)
        {
            _status = status;
            CurrentOperation = Resources.HostFormViewModel__channel_OnOpen_Initialising_components___;
            ImplementConfig(config, channel);
        }

        /// <summary>
        /// Removes itself from Children and then disposes every command in Comm before the base
        /// cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            Children.Remove(this);
            Comm.ForEach(x=>x.Dispose());
            base.Dispose();
        }

    }
    /// <summary>
    /// Plain data holder. It is filled only from WSDailyEvent data in StatusViewModel.
    /// </summary>
    public class LDStatus
    {
        public LDSProcess Process { get; set; }
        public TimeSpan RemainTime { get; set; }
        public int Percent { get; set; }
        public StateLDS State { get; set; }
    }

    /// <summary>
    /// Mirrors the most recent daily events as bindable values. Flags such as Alarm, Mode and the
    /// per-bit alarms have no storage of their own; they are computed from Status each time they
    /// are read.
    /// </summary>
    public class StatusViewModel : BaseViewModel
    {
        private uint _status;
        private double _speed;
        private double[] _temperatures;
        private uint _occCount;
        private uint _tampers;
        private double[] _gValues;
        private double[] _nValues;
        private DailyFile _daily;
        private LDStatus _ldState;
        private DateTime _systemDate;
        private int _detectorTestProgress;
        private int _calibrationProgress;

        /// <summary>
        /// Shows the current local time until the first event arrives. It subscribes directly on
        /// the DailyFile passed in.
        /// </summary>
        public StatusViewModel(BaseViewModel parent, DailyFile daily) : base(parent)
        {
            SystemDate = DateTime.Now;
            Daily = daily;
            Daily.OnGetData += DailyOnOnGetData;
        }

        private void DailyOnOnGetData(object o, AbstractDailyEvent abstractDailyEvent)
        {
            // Every event updates Status, Tampers and SystemDate. The type checks below then add
            // at most one type-specific value.
            Status = abstractDailyEvent.Status;
            Tampers = abstractDailyEvent.Tampers;
            SystemDate = abstractDailyEvent.TimeLabel;
            // Type checks run in this order, and the first match returns. An event of any other
            // type updates only the three common fields.
            var dt = abstractDailyEvent as DTDailyEvent;
            if (dt != null)
            {
                Temperatures = dt.Temperatures;
                return;
            }
            var sp = abstractDailyEvent as SPDailyEvent;
            if (sp != null)
            {
                Speed = sp.Speed;
                return;
            }
            var gx = abstractDailyEvent as GXDailyEvent;
            if (gx != null)
            {
                OccCount = gx.CarCounter;
                return;
            }
            var ws = abstractDailyEvent as WSDailyEvent;
            if (ws != null)
            {
                // A new LDStatus is built for each event, so bindings see a new reference.
                // RemainTime arrives in seconds, so 90 becomes 00:01:30.
                LdState = new LDStatus {Percent = ws.Percent, RemainTime = TimeSpan.FromSeconds(ws.RemainTime), State = ws.State, Process = ws.Process };
                return;
            }
            var cs = abstractDailyEvent as ClbProgressDailyEvent;
            if (cs != null)
            {
                CalibrationProgress = cs.Percent;
                return;
            }
            var dn = abstractDailyEvent as DetProgressDailyEvent;
            if (dn != null)
            {
                DetectorTestProgress = dn.Percent;
                return;
            }
        }

        public DateTime SystemDate
        {
            get { return _systemDate; }
            set
            {
                _systemDate = value;
                RaisePropertyChanged(() => SystemDate);
            }
        }
        public double Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;
                RaisePropertyChanged(() => Speed);
            }
        }
        public double[] Temperatures
        {
            get { return _temperatures; }
            set
            {
                _temperatures = value;
                // MaxTemp is derived from this array, so its change notice is raised together with
                // the array's own.
                RaisePropertyChanged(()=>MaxTemp);
                RaisePropertyChanged(() => Temperatures);
            }
        }

        /// <summary>
        /// Takes the largest value and formats it with no decimals and a literal °C suffix. For
        /// example, 41.6 becomes "42°C".
        /// </summary>
        public string MaxTemp
        {
            get
            {return Temperatures.Max(x => x).ToString("0°C");}
        }

        public uint Tampers
        {
            get { return _tampers; }
            set
            {
                _tampers = value;
                RaisePropertyChanged(() => Tampers);
            }
        }

        /// <summary>
        /// Every flag below is computed from this word, so each one gets a change notice whenever
        /// the word is set, even if the value has not changed.
        /// </summary>
        public uint Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(() => Alarm);
                RaisePropertyChanged(() => AlarmG);
                RaisePropertyChanged(() => AlarmN);
                RaisePropertyChanged(() => Occ);
                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => AlarmG1);
                RaisePropertyChanged(() => AlarmG2);
                RaisePropertyChanged(() => AlarmG3);
                RaisePropertyChanged(() => AlarmG4);
                RaisePropertyChanged(() => AlarmN1);
                RaisePropertyChanged(() => AlarmN2);
                RaisePropertyChanged(() => AlarmN3);
                RaisePropertyChanged(() => AlarmN4);
                RaisePropertyChanged(() => AlarmGSum1);
                RaisePropertyChanged(() => AlarmGSum2);
                RaisePropertyChanged(() => AlarmGSum3);
                RaisePropertyChanged(() => AlarmNSum1);
                RaisePropertyChanged(() => AlarmNSum2);
                RaisePropertyChanged(() => AlarmNSum3);
                RaisePropertyChanged(() => AlarmGAtt);
                RaisePropertyChanged(() => TemperatureAlarm);
                RaisePropertyChanged(() => SpeedAlarm);
                RaisePropertyChanged(() => Tamper);
                RaisePropertyChanged(() => Battery);
                RaisePropertyChanged(() => LoGAlarm);
                RaisePropertyChanged(() => HiGAlarm);
                RaisePropertyChanged(() => LoNAlarm);
                RaisePropertyChanged(() => HiNAlarm);
                RaisePropertyChanged(() => HiLoAlarm);
                RaisePropertyChanged(() => TrafficLight);
                RaisePropertyChanged(() => Mode);
                RaisePropertyChanged(() => IsWorkMode);
            }
        }

        

        public BMode Mode
        {
            get
            {
                // Keeps bits 15, 26 and 28 to 31, then shifts them down by 12. For example, Status
                // 0x00008000 masks to 0x8000 and shifts to 0x8, giving (BMode)8. Bit 0x10000000
                // ends up as 0x10000.
                uint st = Status & 0xF4008000;
                st = st >> 12;
                return (BMode)st;
            }
        }

        /// <summary>
        /// G and N are checked together first. For example, Status 0x0011 sets both G1 and N1,
        /// which gives GNAlarm. G alone gives GAlarm, and N alone gives NAlarm.
        /// </summary>
        public AlarmType Alarm
        {
            get
            {
                if (AlarmG && AlarmN)
                    return AlarmType.GNAlarm;
                if (AlarmG)
                    return AlarmType.GAlarm;
                if (AlarmN)
                    return AlarmType.NAlarm;
                return AlarmType.NoAlarm;

            }
        }

        /// <summary>
        /// 0x470F is the union of G1 to G4 (0x000F), GSum1 to GSum3 (0x0100, 0x0200, 0x0400) and
        /// GAtt (0x4000), so any one of those bits sets AlarmG.
        /// </summary>
        public bool AlarmG { get { return (Status & 0x470F) != 0x0; } }
        /// <summary>
        /// 0x38F0 is the union of N1 to N4 (0x00F0) and NSum1 to NSum3 (0x0800, 0x1000, 0x2000).
        /// </summary>
        public bool AlarmN { get { return (Status & 0x38F0) != 0; } }
        public bool Occ { get { return (Status & 0x2000000) != 0; } }
        public bool TrafficLight { get { return (Status & 0x8000000) != 0; } }

        public bool AlarmG1 { get { return (Status & 0x0001) != 0; } }
        public bool AlarmG2 { get { return (Status & 0x0002) != 0; } }
        public bool AlarmG3 { get { return (Status & 0x0004) != 0; } }
        public bool AlarmG4 { get { return (Status & 0x0008) != 0; } }
        public bool AlarmN1 { get { return (Status & 0x0010) != 0; } }
        public bool AlarmN2 { get { return (Status & 0x0020) != 0; } }
        public bool AlarmN3 { get { return (Status & 0x0040) != 0; } }
        public bool AlarmN4 { get { return (Status & 0x0080) != 0; } }
        public bool AlarmGSum1 { get { return (Status & 0x0100) != 0; } }
        public bool AlarmGSum2 { get { return (Status & 0x0200) != 0; } }
        public bool AlarmGSum3 { get { return (Status & 0x0400) != 0; } }
        public bool AlarmGAtt { get { return (Status & 0x4000) != 0; } }
        public bool AlarmNSum1 { get { return (Status & 0x0800) != 0; } }
        public bool AlarmNSum2 { get { return (Status & 0x1000) != 0; } }
        public bool AlarmNSum3 { get { return (Status & 0x2000) != 0; } }

        /// <summary>
        /// 0xF00000 covers the four bits tested one by one in LoGAlarm, HiGAlarm, LoNAlarm and
        /// HiNAlarm, so this flag is true if any one of them is set.
        /// </summary>
        public bool HiLoAlarm { get { return (Status & 0xf00000) != 0; } }
        public bool LoGAlarm { get { return (Status & 0x100000) != 0; } }
        public bool HiGAlarm { get { return (Status & 0x200000) != 0; } }
        public bool LoNAlarm { get { return (Status & 0x400000) != 0; } }
        public bool HiNAlarm { get { return (Status & 0x800000) != 0; } }

        public bool TemperatureAlarm { get { return (Status & 0x10000) != 0; } }
        public bool SpeedAlarm { get { return (Status & 0x20000) != 0; } }
        public bool Tamper { get { return (Status & 0x40000) != 0; } }
        public bool Battery { get { return (Status & 0x80000) != 0; } }

        public uint OccCount
        {
            get { return _occCount; }
            set
            {
               _occCount=value;
                RaisePropertyChanged(() => OccCount);
            }
        }

        public LDStatus LdState
        {
            get { return _ldState; }
            set
            {
                _ldState = value;
                RaisePropertyChanged(() => LdState);
            }
        }

        /// <summary>
        /// Decodes Mode from Status again on each comparison. Its change notice is raised from the
        /// Status setter.
        /// </summary>
        public bool IsWorkMode => Mode == BMode.DetInMov || Mode == BMode.LongDwell || Mode == BMode.Normal;

        public DailyFile Daily
        {
            get { return _daily; }
            set
            {
                _daily = value;
                RaisePropertyChanged(() => Daily);
            }
        }

        public int DetectorTestProgress
        {
            get { return _detectorTestProgress; }
            set
            {
                _detectorTestProgress = value;
                RaisePropertyChanged(() => DetectorTestProgress);
            }
        }

        public int CalibrationProgress
        {
            get { return _calibrationProgress; }
            set
            {
                _calibrationProgress = value;
                RaisePropertyChanged(() => CalibrationProgress);
            }
        }

        /// <summary>
        /// Unsubscribes only when a DailyFile is present, then clears the reference, so a second
        /// call does nothing to the handler.
        /// </summary>
        public override void Dispose()
        {
            if (Daily != null)
            {
                Daily.OnGetData -= DailyOnOnGetData;
            }
            Daily=null;
            base.Dispose();
        }
    }
}
