using System.ComponentModel;
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000ET.Core.Interfaces;
using PM5000RC.Properties;
using PM5000RC.ViewModels.Configuration;
using PM5000RC.ViewModels.LongDwell;

namespace PM5000RC.ViewModels
{
    /// <summary>
    /// The online page: switches the monitor's mode and shows the page for the mode it is in
    /// (online values, or long dwell), or a message while it is in a mode of its own (calibration,
    /// detector test, false alarm test, firmware).
    /// </summary>
    public class OnlineGeneralViewModel : BaseViewModel
    {
        /// <summary>
        /// Status word bit of each row index 0..6 (detectors 1-4, sums 1-3) of the gamma channel.
        /// </summary>
        public static readonly long[] ALARM_INDEX_GAMMA = { 0x0001, 0x0002, 0x0004, 0x0008, 0x0100, 0x0200, 0x0400 };

        /// <summary>
        /// Status word bit of each row index 0..6 (detectors 1-4, sums 1-3) of the neutron channel.
        /// </summary>
        public static readonly long[] ALARM_INDEX_NEUTRON = { 0x0010, 0x0020, 0x0040, 0x0080, 0x0800, 0x1000, 0x2000 };

        private readonly StatusViewModel _status;
        private readonly AbstractConnectionSettings _settings;
        private BaseViewModel _context;
        private string _message;
        private BMode? _mode;

        public OnlineGeneralViewModel(BaseViewModel parent, StatusViewModel status, AbstractConnectionSettings cs) : base(parent)
        {
            _status = status;
            _settings = cs;
            _status.PropertyChanged += StatusOnPropertyChanged;
            ShowMode(_status.Mode);
        }

        public override string DisplayName => Resources.DisplayNameOnline;

        /// <summary>
        /// The page for the monitor's mode; null while Message is shown.
        /// </summary>
        public BaseViewModel Context
        {
            get { return _context; }
            set
            {
                if (_context != null)
                    _context.Dispose();
                _context = value;
                RaisePropertyChanged(() => Context);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public ICommand NormalMode
        {
            get { return new DelegateCommand(() => RunOperation(() => PM5000ET.Core.Commands.NormalMode(Channel)), () => CanSwitchTo(BMode.Normal)); }
        }

        public ICommand LongDwellMode
        {
            get { return new DelegateCommand(() => RunOperation(() => PM5000ET.Core.Commands.LongDwellMode(Channel)), () => CanSwitchTo(BMode.LongDwell)); }
        }

        public ICommand DetectionInMovingMode
        {
            get { return new DelegateCommand(() => RunOperation(() => PM5000ET.Core.Commands.DetectionInMovingMode(Channel)), () => CanSwitchTo(BMode.DetInMov)); }
        }

        private IChanel Channel
        {
            get { return _status.Daily.Channel; }
        }

        /// <summary>
        /// A mode is offered from another working mode, over an open link, with nothing else running.
        /// </summary>
        private bool CanSwitchTo(BMode mode)
        {
            return _status.Daily != null && Channel.Status == ChanelStatus.Connected && ActionInNotProgress &&
                   _status.IsWorkMode && _status.Mode != mode;
        }

        private void StatusOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mode")
                ShowMode(_status.Mode);
        }

        /// <summary>
        /// Rebuilds the page only when the mode changes; the status word is raised on every event.
        /// </summary>
        private void ShowMode(BMode mode)
        {
            if (_mode == mode) return;
            _mode = mode;
            RaisePropertyChanged(() => NormalMode);
            RaisePropertyChanged(() => LongDwellMode);
            RaisePropertyChanged(() => DetectionInMovingMode);
            switch (mode)
            {
                case BMode.Normal:
                case BMode.DetInMov:
                    Message = null;
                    if (!(Context is OnlineViewModel))
                        Context = new OnlineViewModel(this, _status.Daily, _settings);
                    break;
                case BMode.LongDwell:
                    Message = null;
                    Context = new LongDwelViewModel(this, _status.Daily);
                    break;
                default:
                    Context = null;
                    Message = mode == BMode.Calibration ? Resources.OnlineGeneralViewModel_StatusOnPropertyChanged_Monitor_is_in_the_Calibration_mode__Selected_mode_is_not_available_
                        : mode == BMode.DetectorTest ? Resources.OnlineGeneralViewModel_StatusOnPropertyChanged_Monitor_is_in_the_Detector_Test_mode__Selected_mode_is_not_available_
                        : mode == BMode.FalseTest ? Resources.OnlineGeneralViewModel_StatusOnPropertyChanged_Monitor_is_in_the_FAT_mode__Selected_mode_is_not_available_
                        : Resources.OnlineGeneralViewModel_StatusOnPropertyChanged_Monitor_is_in_the_Firmware_mode__Selected_mode_is_not_available_;
                    break;
            }
        }

        public override void Dispose()
        {
            _status.PropertyChanged -= StatusOnPropertyChanged;
            Context = null;
            base.Dispose();
        }
    }
}
