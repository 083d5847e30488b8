/*
 * Page that starts and stops the monitor's false alarm test and shows its counters. It listens to
 * the daily file's data events, takes IsRunning from a status bit and reads the three counters
 * from result events. Start and Stop are enabled on opposite values of IsRunning, and both require
 * a connected channel and a built Model. Dispose unsubscribes, then disposes the Model it created.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;
using PM5000ET.Core;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels
{
    public class FalseAlarmTestViewModel : BaseViewModel
    {
        public override string DisplayName {get { return Resources.DisplayNameFAT; }}

        public string Description
        {
            get { return Resources.FalseAlarmTestViewModel_Description_Start_false_alarm_test_internal_routine_for_the_monitor; }
        }

        

        public FalseAlarmTestViewModel(BaseViewModel parent, DailyFile daily):base(parent)
        {
            // With no daily file, the constructor leaves _daily and Model null, so both commands
            // stay disabled and Dispose skips the unsubscribe.
            if (daily == null) return;

            _daily = daily;

            _daily.OnGetData += GetData;

            // The status view model is passed on only when the parent is a HostFormViewModel;
            // otherwise null is passed.
            var host = parent as HostFormViewModel;
            var status = host != null ? host.StatusVM : null;
            Model = new SettingPageDetailsViewModel(this,new Commands(Resources.FATFile, 0, 
                Resources.FalseAlarmTestViewModel_FalseAlarmTestViewModel_FAT, daily.Channel), status);
        }

        private void GetData(object o, AbstractDailyEvent abstractDailyEvent)
        {

            // IsRunning follows bit 29 of every event's Status, mask 0x20000000.
            IsRunning = (abstractDailyEvent.Status & (0x01 << 29)) != 0;
            

            var fatRes = abstractDailyEvent as FATDailyEvent;

            // The command getters return new DelegateCommand objects, so raising these makes
            // bindings fetch fresh commands whose can-execute checks see the new IsRunning. This
            // happens for every event, not only test results.
            RaisePropertyChanged(()=> StartTest);
            RaisePropertyChanged(()=>StopTest);

            // Only FATDailyEvent updates the three counters; other events leave the last values
            // shown.
            if (fatRes==null) return;

            OccNum = fatRes.OccNum;
            GAlarmNum = fatRes.GAlarmNum;
            NAlarmNum = fatRes.NAlarmNum;

        }

        public ICommand StartTest{get { return new DelegateCommand(OnStartTest, OnCanStartTest); }}

        public ICommand StopTest{get { return new DelegateCommand(OnStopTest, OnCanStopTest); }}

        public bool IsRunning { get { return _isRunning; } set { _isRunning = value;  RaisePropertyChanged(()=>IsRunning);} }

        public int OccNum { get { return _occNum; } set { _occNum = value;  RaisePropertyChanged(()=>OccNum);}}

        public int GAlarmNum { get { return _gAlarmNum; } set { _gAlarmNum = value; RaisePropertyChanged(() => GAlarmNum); } }

        public int NAlarmNum { get { return _nAlarmNum; } set { _nAlarmNum = value;  RaisePropertyChanged(()=>NAlarmNum);} }

        public SettingPageDetailsViewModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }
        
        private bool OnCanStartTest()
        {
            return Model!=null &&  _daily!=null &&
                _daily.Channel.Status == PM5000ET.Core.Interfaces.ChanelStatus.Connected &&
                !IsRunning;
        }

        private void OnStartTest()
        {
            RunOperation(()=>PM5000ET.Core.Commands.StartFalseAlarmTest(_daily.Channel));
        }

        /// <summary>
        /// Stop is enabled only while the device reports the test running, the opposite of
        /// OnCanStartTest.
        /// </summary>
        private bool OnCanStopTest()
        {
            return Model!=null && _daily!=null &&
                _daily.Channel.Status == PM5000ET.Core.Interfaces.ChanelStatus.Connected &&
                IsRunning;
        }

        private void OnStopTest()
        {
            RunOperation(()=>PM5000ET.Core.Commands.StopFalseAlarmTest(_daily.Channel));
        }

        public override void Dispose()
        {
            if (_daily != null)
                _daily.OnGetData -= GetData;
            _daily = null;
            // This view model created Model in its constructor and so disposes it here.
            if (Model != null)
                Model.Dispose();
            base.Dispose();
        }

        #region Private Fields
        
        private SettingPageDetailsViewModel _model;
        private DailyFile _daily;
        private bool _isRunning;
        private int _occNum;
        private int _gAlarmNum;
        private int _nAlarmNum;

        #endregion
    }
}
