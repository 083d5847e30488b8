/*
 * Drives the long-dwell page for one DailyFile channel. It builds the command settings model and
 * creates a gamma channel view model, a neutron one, or both, depending on the values in
 * Commands._detectors. It exposes Halt, Background and Measurement commands that send the matching
 * long-dwell requests for the channel. Whether those commands are enabled follows the StateLDS
 * taken from each WSDailyEvent. Dispose detaches the handler and disposes the child view models,
 * which subscribe to the same daily file.
 */
using System.Linq;
using System.Threading;
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000ET.Core;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels.LongDwell
{
    /// <summary>
    /// Represents ViewModel for LongDwell
    /// </summary>
    public class LongDwelViewModel : BaseViewModel
    {
        private DailyFile _daily;
        private SettingPageDetailsViewModel _commands;
        private StateLDS _state;
        private LongDwellChannelViewModel _nValues;
        private LongDwellChannelViewModel _gValues;
        public LongDwelViewModel(BaseViewModel parent, DailyFile daily)
            : base(parent)
        {
            // This sets the culture of the whole calling thread, not only of this view model, so
            // later culture-dependent formatting on this thread follows the saved language.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(Settings.Default.CurrentLanguage);
            _daily = daily;
            _daily.OnGetData += OnGetData;
            var cmd = new Commands(Resources.LongDwellFile, 0, Resources.LongDwelViewModel_LongDwelViewModel_Long_Dwell, daily.Channel);
            LdCommands = new SettingPageDetailsViewModel(this, cmd);
            var detectors = PM5000ET.Core.Commands._detectors;
            // A channel view model is created only when a matching detector value exists, so
            // either property may stay null. Any value of 3 or less creates the gamma model and
            // any value above 3 creates the neutron model; for example, values {1, 5} create both.
            if (detectors.Any(x => x <= 3))
                GValues = new LongDwellChannelViewModel(this, _daily, TypeChanel.Gamma);
            if (detectors.Any(x => x > 3))
                NValues = new LongDwellChannelViewModel(this, _daily, TypeChanel.Neutrone);
        }

        public ICommand Halt
        {
            // Each read builds a new DelegateCommand. After the property change is raised, a
            // binding that reads the property again gets a command whose can-execute check sees
            // the current _state.
            get { return new DelegateCommand(OnHalt, OnCanHalt); }
        }

        public ICommand Background
        {
            get { return new DelegateCommand(OnBackground, OnCanBackground); }
        }

        public ICommand Measurement
        {
            get { return new DelegateCommand(OnMeasurement, OnCanMeasurement); }
        }


        /// <summary>
        /// Background and Measurement are enabled whenever the state is not Halt, and
        /// Halt only when it is. Until the first WSDailyEvent arrives, the state is the enum's
        /// default value.
        /// </summary>
        private bool OnCanBackground()
        {
            return _state != StateLDS.Halt;
        }
        private void OnBackground()
        {
            RunOperation(() =>
            {
                PM5000ET.Core.Commands.LongDwellBackground(_daily.Channel);
            });
        }

        private bool OnCanMeasurement()
        {
            return _state != StateLDS.Halt;
        }
        private void OnMeasurement()
        {
            // Alarm flags on every row of each existing channel are cleared before the measurement
            // request is sent, so alarms from an earlier run are not left showing.
            if (GValues != null)
                GValues.Values.ForEach(x => x.Alarm = false);
            if (NValues != null)
                NValues.Values.ForEach(x => x.Alarm = false);
            RunOperation(() =>
            {
                PM5000ET.Core.Commands.LongDwellMeasurement(_daily.Channel);
            });
        }

        private bool OnCanHalt()
        {
            return _state == StateLDS.Halt;
        }
        private void OnHalt()
        {
            RunOperation(() =>
            {
                PM5000ET.Core.Commands.LongDwellHalt(_daily.Channel);
            });
        }



        private void OnGetData(object o, AbstractDailyEvent ev)
        {

            // Only WSDailyEvent is handled here; caliber, measure and alarm events are left to the
            // channel view models.
            var dailyEvent = ev as WSDailyEvent;
            if (dailyEvent != null)
            {
                _state = dailyEvent.State;
                RaisePropertyChanged(() => Halt);
                RaisePropertyChanged(() => Measurement);
                RaisePropertyChanged(() => Background);
            }
        }
        

        #region Property

        /// <summary>
        /// Gets or sets LongDwell neutron channel data 
        /// </summary>
        public LongDwellChannelViewModel NValues
        {
            get { return _nValues; }
            set
            {
                _nValues = value;
                RaisePropertyChanged(() => NValues);
            }
        }

        /// <summary>
        /// Gets or sets LongDwell gamma channel data 
        /// </summary>
        public LongDwellChannelViewModel GValues
        {
            get { return _gValues; }
            set
            {
                _gValues = value;
                RaisePropertyChanged(() => GValues);
            }
        }

        /// <summary>
        /// Gets or sets LongDwell commands model
        /// </summary>
        public SettingPageDetailsViewModel LdCommands
        {
            get { return _commands; }
            set
            {
                _commands = value;
                RaisePropertyChanged(() => LdCommands);
            }
        }

        #endregion

        /// <summary>
        /// Clears object
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing before dropping the reference stops the daily file from calling back
            // into this disposed object. The children are then disposed so that their own handlers
            // are removed as well.
            if (_daily != null)
                _daily.OnGetData -= OnGetData;
            _daily = null;
            if (GValues != null)
                GValues.Dispose();
            if (NValues != null)
                NValues.Dispose();
            if (LdCommands != null)
                LdCommands.Dispose();
            base.Dispose();
        }
    }
}
