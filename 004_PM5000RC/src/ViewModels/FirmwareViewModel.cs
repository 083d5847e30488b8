/*
 * Drives a firmware update: load a file into a line buffer, upload it to the monitor's flash, then
 * rewrite the selected detectors one at a time and clear the buffer. Every daily event sets
 * IsWriting from status bit 31 and re-raises the four commands, whose can-execute checks depend on
 * it. Progress events update Percent, Addr and State. When State reaches Ok or Er it signals _are,
 * which the rewrite loop waits on before moving to the next detector. Loading a file and uploading
 * require IsWriting false; rewriting detectors requires it true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000ET.Core;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels
{
    /// <summary>
    /// One detector address (Key) and whether it is selected for rewriting (Value). The constructor
    /// adds each one unselected.
    /// </summary>
    public class DetMask
    {
        public byte Key { get; set; }

        public bool Value { get; set; }
    }

    public class FirmwareViewModel : BaseViewModel
    {
        #region Private Prop

        private string _filename;
        
        private IEnumerable<string> _firmwareBuffer;

        private ObservableCollection<DetMask> _detectors;

        private DailyFile _daily;

        private WDState _state;

        private int _percent;
        
        private byte _addr;

        private bool _isWriting;

        /// <summary>
        /// Shared between the daily-event handler, which sets it through State, and the rewrite
        /// loop, which waits on it. Each Set releases one wait.
        /// </summary>
        private readonly AutoResetEvent _are = new AutoResetEvent(false);

        /// <summary>
        /// Time of the last progress event, which the rewrite loop compares against its one-minute
        /// limit.
        /// </summary>
        private DateTime _lastReport;

        #endregion

        #region Public Prop

        public override string DisplayName {get { return Resources.DisplayNameFirmware; }}

        public string Description
        {
            get { return @"Update firmware to new version"; }
        }

        #endregion

        /// <summary>
        /// daily must not be null, since the next line dereferences it.
        /// </summary>
        public FirmwareViewModel(BaseViewModel parent, DailyFile daily, 
            IEnumerable<byte> detectors):base(parent)
        {
            Daily = daily;
            Daily.OnGetData += DailyOnOnGetData;
            
            Detectors = new ObservableCollection<DetMask>();
            foreach (var key in detectors)
                Detectors.Add(new DetMask {Key = key,Value = false});
            
        }

        private void DailyOnOnGetData(object o, AbstractDailyEvent abstractDailyEvent)
        {
            // The unsigned literal keeps the mask at 0x80000000, bit 31, as a uint.
            IsWriting = (abstractDailyEvent.Status & (0x01u << 31)) != 0;
            // The command getters build new DelegateCommand objects, so raising them makes
            // bindings recheck can-execute against the new IsWriting.
            RaisePropertyChanged(() => GetBuffer);
            RaisePropertyChanged(() => ClearBuffer);
            RaisePropertyChanged(() => WriteDetectors);
            RaisePropertyChanged(() => UploadFirmware);

            var wd = abstractDailyEvent as WDDailyEvent;

            if (wd == null) return;

            _lastReport = DateTime.Now;
            Percent = wd.Percent;
            Addr = wd.Addr;
            // State is set after Percent and Addr; its setter may release the rewrite loop when
            // the state is Ok or Er.
            State = wd.State;

            // For example: "Writing detector 3, Complete 40%, State: Proc ".
            CurrentOperation = string.Format("Writing detector {0}, Complete {1}%, State: {2} ",Addr,Percent,State);
        }

        public ICommand GetBuffer { get { return new DelegateCommand(OnGetBuffer, OnCanGetBuffer); } }

        public ICommand UploadFirmware { get { return new DelegateCommand(OnUploadFirmware, OnCanUploadFirmware); } }

        public ICommand ClearBuffer { get { return new DelegateCommand(OnClearBuffer, OnCanClearBuffer); } }

        public ICommand WriteDetectors { get { return new DelegateCommand(OnWriteDetectors, OnCanWriteDetectors); } }

        private bool OnCanWriteDetectors()
        {
            // Needs at least one ticked detector and the device reporting bit 31 set.
            return Detectors.Any(x => x.Value) && IsWriting;
        }

        private void OnWriteDetectors()
        {
            RunOperation(()=>
            {
                // The event is reset per run; State signals it when a detector reports Ok or Er,
                // letting the loop move to the next detector.
                _are.Reset();
                foreach (var fromDet in Detectors.Where(x => x.Value))
                {
                    // Each detector starts in process, so its final state is always a change.
                    State = WDState.Proc;
                    // Resetting the timestamp measures the one-minute silence from this detector's
                    // start command, not from the previous detector.
                    _lastReport = DateTime.Now;
                    PM5000ET.Core.Commands.StartDetectorRewriting(Daily.Channel, fromDet.Key);
                    // Waits while the detector keeps reporting; one silent for a minute without a
                    // final state fails the run, which clears the buffer.
                    while (!_are.WaitOne(TimeSpan.FromMinutes(1)))
                        if (DateTime.Now - _lastReport > TimeSpan.FromMinutes(1))
                            throw new TimeoutException(string.Format("Detector {0} stopped reporting its rewriting.", fromDet.Key));
                }
            }, ()=> RunOperation(OnClearBuffer), ()=> RunOperation(OnClearBuffer));
        }

        private bool OnCanClearBuffer()
        {
            // Clearing is offered only while the device reports bit 31 set.
            return Daily!=null &&
                Daily.Channel!=null &&
                Daily.Channel.Status == PM5000ET.Core.Interfaces.ChanelStatus.Connected && IsWriting;
        }

        private void OnClearBuffer()
        {
            RunOperation(()=> 
            {
                CurrentOperation = @"Clearing Buffer...";
                PM5000ET.Core.Commands.ClearFlashMemoryBuffer(Daily.Channel);
            });
        }

        private bool OnCanUploadFirmware()
        {
            // Uploading needs a non-empty loaded buffer, a connected channel and bit 31 clear.
            return FirmwareBuffer != null && FirmwareBuffer.Any() &&
                Daily!=null &&
                Daily.Channel!=null &&
                Daily.Channel.Status == PM5000ET.Core.Interfaces.ChanelStatus.Connected && !IsWriting;
        }

        private void OnUploadFirmware()
        {
            // InitMemory runs first. The second argument starts a nested operation that writes
            // FirmwareBuffer, and the other callbacks given here lead to OnClearBuffer.
            RunOperation(()=>
                {
                    CurrentOperation = @"Init Memory";
                    PM5000ET.Core.Commands.InitMemory(Daily.Channel);
                }, 
                ()=> RunOperation(()=>
                {
                    CurrentOperation = @"Uploading Firmware...";
                    PM5000ET.Core.Commands.WriteFirmwareBuffer(Daily.Channel, FirmwareBuffer);
                    }, null, OnClearBuffer),
                ()=> RunOperation(OnClearBuffer));
        }

        public string Filename
        {
            get{return _filename; }
            set
            {
                _filename = value;
                RaisePropertyChanged(() => Filename);
            }
        }

        public IEnumerable<string> FirmwareBuffer
        {
            get { return _firmwareBuffer; }
            set
            {
                _firmwareBuffer = value;
                RaisePropertyChanged(()=>FirmwareBuffer);
            }
        }

        public ObservableCollection<DetMask> Detectors
        {
            get { return _detectors; }
            set
            {
                _detectors = value;
                RaisePropertyChanged(() => Detectors);
            }
        }

        public DailyFile Daily
        {
            get { return _daily; }
            set
            {
                _daily = value;
                RaisePropertyChanged(() => Daily);
            }
        }

        public WDState State
        {
            get { return _state; }
            private set
            {
                // Equal values return early, so a repeated Ok report does not Set the event a
                // second time; moving from Proc to Ok does Set it.
                if (_state == value) return;

                _state = value;

                if (_state == WDState.Ok || _state == WDState.Er)
                    _are.Set();

                RaisePropertyChanged(() => State);
            }
        }

        public int Percent
        {
            get { return _percent; }
            private set
            {
                _percent = value;
                RaisePropertyChanged(() => Percent);
            }
        }

        public byte Addr
        {
            get { return _addr; }
            private set
            {
                _addr = value;
                RaisePropertyChanged(() => Addr);
            }
        }

        public bool IsWriting
        {
            get { return _isWriting; }
            set
            {
                // Skipping unchanged values keeps every daily event from raising IsWriting again.
                if (_isWriting == value) return;
                _isWriting = value;
                RaisePropertyChanged(() => IsWriting);
            }
        }

        private bool OnCanGetBuffer()
        {
            // A new file can be loaded only while the device is not writing.
            return !IsWriting;
        }

        private void OnGetBuffer()
        {
            var dialog = new OpenFileDialog();

            var res = dialog.ShowDialog();

            // Cancelling the dialog leaves Filename and FirmwareBuffer unchanged.
            if (res != DialogResult.OK)
                return;

            Filename = dialog.FileName;
            
            // The unpacked lines replace any earlier buffer and decide whether uploading is
            // enabled.
            FirmwareBuffer = PM5000ET.Core.Commands.UnpackFirmware(Filename);
        }

        public override void Dispose()
        {
            // Unsubscribing before disposing _are means no later event can reach State and Set a
            // disposed handle.
            if (Daily != null)
                Daily.OnGetData -= DailyOnOnGetData;
            Daily = null;
            _are.Dispose();
            base.Dispose();
        }
    }
}
