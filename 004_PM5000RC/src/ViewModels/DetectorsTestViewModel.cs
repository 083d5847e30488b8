/*
 * Page that starts the detectors test on the monitor and shows what the device reports back. The
 * constructor subscribes to the daily file's data events. Each event sets IsRunning from a status
 * bit, then fills Result from a result event or Percent from a progress event. Dispose
 * unsubscribes and drops the daily file.
 */
using System.Collections.Generic;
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
    public class DetectorsTestViewModel : BaseViewModel
    {
        public override string DisplayName { get { return Resources.DisplayNameDetectorTest; } }

        public string Description { get { return @"Start dispertion detectors test for the monitor"; } }

        public ICommand StartTest{get { return new DelegateCommand(OnStartTest, OnCanStartTest); } }

        public DetectorsTestViewModel(BaseViewModel parent, DailyFile daily, IEnumerable<byte> detectors) : base(parent)
        {
            _daily = daily;
            _detectors = detectors;
            // daily must not be null, since it is dereferenced here. The subscription lasts until
            // Dispose.
            _daily.OnGetData += GetData;
        }

        public DETResult[] Result
        {
            get { return _result; }
            set
            {
                _result = value;
                RaisePropertyChanged(() => Result);
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                RaisePropertyChanged(() => IsRunning);
            }
        }        

        public int Percent
        {
            get { return _percent; }
            set
            {
                _percent = value;
                RaisePropertyChanged(() => Percent);
            }
        }

        /// <summary>
        /// The test can start only on a connected channel and while the device does not report it
        /// running.
        /// </summary>
        private bool OnCanStartTest()
        {
            return _daily != null &&
                _daily.Channel.Status == PM5000ET.Core.Interfaces.ChanelStatus.Connected &&
                !IsRunning;
        }

        private void OnStartTest()
        {
            RunOperation(()=>PM5000ET.Core.Commands.StartDetectorsTest(_daily.Channel));
        }

        private void GetData(object o, AbstractDailyEvent abstractDailyEvent)
        {
            // IsRunning follows bit 28 of every event's Status, mask 0x10000000; a status of
            // 0x10000000 gives true, and 0 gives false.
            IsRunning = (abstractDailyEvent.Status & (0x01 << 28)) != 0;

            var detRes = abstractDailyEvent as DETDailyEvent;

            // A result event returns here, so only a progress event can change Percent.
            if (detRes!=null)
            {
                Result = detRes.Result;
                return;
            }

            var progress = abstractDailyEvent as DetProgressDailyEvent;

            if (progress != null)
                Percent = progress.Percent;
        }

        public override void Dispose()
        {
            // Unsubscribing stops the daily file from calling GetData after disposal. Clearing
            // _daily makes OnCanStartTest return false.
            if (_daily != null)
                _daily.OnGetData -= GetData;
            _daily = null;
            base.Dispose();
        }

        #region Private Fields
        
        private DailyFile _daily;
        private DETResult[] _result;
        private IEnumerable<byte> _detectors;
        private bool _isRunning;
        private int _percent;
        
        #endregion
    }
}
