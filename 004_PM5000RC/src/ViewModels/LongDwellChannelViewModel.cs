/*
 * Holds one channel's long-dwell table, either gamma or neutron, as five rows with Index 0 to 4.
 * Rows are filled from caliber, measure and alarm events raised by the shared DailyFile, but only
 * from those whose channel type matches this instance. Process and percent come from every
 * WSDailyEvent, whatever its channel. Each row's Index selects both its element in the event's
 * value array and its alarm mask.
 */
using System;
using System.Collections.Generic;
using LightMVVM;
using LightMVVM.ViewModels;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels
{
    /// <summary>
    /// Represents ViewModel for single channel LongDwell
    /// </summary>
    public class LongDwellChannelViewModel : BaseViewModel
    {
        List<WData> _values;
        private DailyFile _daily;
        private TypeChanel _type;
        private LDSProcess _currentProcess;
        private int _percent;

        public LongDwellChannelViewModel(BaseViewModel parent, DailyFile daily, TypeChanel type) : base(parent)
        {
            _daily = daily;
            _type = type;
            _daily.OnGetData += DailyOnOnGetData;
            // The handler uses the Index values 0 to 4 as array positions. Every matching event
            // must therefore carry at least five values, and each alarm mask table must have at
            // least five entries, or the lookup throws.
            Values = new List<WData>()
            {
                new WData()
                {
                    Name = Resources.LongDwellChannelViewModel_LongDwellChannelViewModel_Detector_0,
                    Index = 0
                },
                new WData()
                {
                    Name = Resources.LongDwellChannelViewModel_LongDwellChannelViewModel_Detector_1,
                    Index = 1
                },
                new WData()
                {
                    Name = Resources.LongDwellChannelViewModel_LongDwellChannelViewModel_Detector_2,
                    Index = 2
                },
                new WData()
                {
                    Name = Resources.LongDwellChannelViewModel_LongDwellChannelViewModel_Detector_3,
                    Index = 3
                },
                new WData()
                {
                    Name = Resources.LongDwellChannelViewModel_LongDwellChannelViewModel_Summ,
                    Index = 4
                },
            };
        }

        public override string DisplayName
        {
            get
            {
                // Any type other than Gamma gets the neutron channel name.
                if (_type == TypeChanel.Gamma)
                    return Resources.LongDwellChannelViewModel_DisplayName_Gamma_channel;
                return Resources.LongDwellChannelViewModel_DisplayName_Neutron_channel;
            }
        }

        void DailyOnOnGetData(object o, AbstractDailyEvent abstractDailyEvent)
        {
            // The checks run in turn and each matching branch returns, so one event updates at
            // most one kind of data. Events for the other channel type fall through to the
            // WSDailyEvent check and otherwise change nothing.
            var wCaliberEvent = abstractDailyEvent as WCaliberEvent;
            if (wCaliberEvent != null && wCaliberEvent.TypeChanel == _type)
            {
                foreach (var item in Values)
                {
                    // A caliber event resets each row's alarm and replaces its CValue, leaving
                    // MValue unchanged.
                    item.Alarm = false;
                    item.CValue = wCaliberEvent.Values[item.Index];
                }
                return;
            }
            var measureEvent = abstractDailyEvent as WMeasureEvent;
            if (measureEvent != null && measureEvent.TypeChanel == _type)
            {
                foreach (var item in Values)
                {
                    // A measure event updates only MValue. Alarm flags keep their values until a
                    // caliber event, an alarm event or the parent's Measurement command changes
                    // them.
                    item.MValue = measureEvent.Values[item.Index];
                }
                return;
            }
            var alarmEvent = abstractDailyEvent as WAlarmEvent;
            if (alarmEvent != null && alarmEvent.TypeChanel == _type)
            {
                foreach (var item in Values)
                {
                    // An alarm event also refreshes MValue. For example, a status of 6 with a row
                    // mask of 4 gives 4, which sets that row's alarm, while a mask of 1 gives 0
                    // and clears it.
                    item.MValue = alarmEvent.Values[item.Index];
                    // The status is masked with this row's bit mask for the channel. The flag is set
                    // when the masked result is above zero.
                    if (_type == TypeChanel.Gamma)
                        item.Alarm = (abstractDailyEvent.Status & OnlineGeneralViewModel.ALARM_INDEX_GAMMA[item.Index]) > 0;
                    else
                        item.Alarm = (abstractDailyEvent.Status & OnlineGeneralViewModel.ALARM_INDEX_NEUTRON[item.Index]) > 0; 
                }
                return;
            }
            var dailyEvent = abstractDailyEvent as WSDailyEvent;
            if (dailyEvent != null)
            {
                // No channel check is made here, so the gamma and neutron view models both show
                // the same process and percent.
                CurrentProcess = dailyEvent.Process;
                Percent = dailyEvent.Percent;
            }
        }


        /// <summary>
        /// Gets or sets data by detectors gamma or neutron channels
        /// </summary>
        public List<WData> Values
        {
            get { return _values; }
            set
            {
                _values = value;
                RaisePropertyChanged(() => Values);
            }
        }

        /// <summary>
        /// Gets or sets current LDS process
        /// </summary>
        public LDSProcess CurrentProcess
        {
            get { return _currentProcess; }
            set
            {
                _currentProcess = value;
                RaisePropertyChanged(() => CurrentProcess);
            }
        }

        /// <summary>
        /// Gets or sets time progress in percent
        /// </summary>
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
        /// Clears object
        /// </summary>
        public override void Dispose()
        {
            // The handler is removed before the reference is cleared, so the daily file stops
            // updating this object. Setting Values to null raises a change notice for the rows.
            if (_daily != null)
                _daily.OnGetData -= DailyOnOnGetData;
            _daily = null;
            Values = null;
            base.Dispose();
        }
    }
}
