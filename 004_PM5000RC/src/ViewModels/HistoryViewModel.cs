/*
 * Drives the event-history page. Its commands read the device's internal event log through a
 * History object over the data channel, clear that log, abort a running read, or export the
 * collected items to a semicolon-separated CSV file. The constructor builds History from the
 * channel and turns on WPF collection synchronization for its buffer, so the bound list can be
 * accessed from other threads. A read runs through RunOperation with the work and two further
 * callbacks, and both callbacks publish History.Buffer into the bindable Buffer property. Whether
 * each command is enabled depends on the channel's connection, the ActionInNotProgress flag and,
 * when a status view model is given, the device mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Data;
using System.Windows;
using PM5000ET.Core;
using PM5000ET.Core.Interfaces;
using LightMVVM.ViewModels;
using System.Windows.Input;
using LightMVVM.Helpers;
using System.Windows.Controls;
using Microsoft.Win32;

namespace PM5000RC.ViewModels
{
    /// <summary>
    /// Представление для страницы истории событий
    /// </summary>
    public class HistoryViewModel : BaseViewModel
    {
        private History _history;       // История событий

        private IChanel _channel;      // Канал обмена данными

        /// <summary>
        /// List the view binds to. It is set to an empty list when a read starts and replaced by
        /// History.Buffer afterwards.
        /// </summary>
        private List<HistoryItem> _buffer;

        /// <summary>
        /// May be null. In that case the device-mode checks in the can-execute methods are skipped.
        /// </summary>
        private StatusViewModel _status;

        /// <summary>
        /// Заголовок страницы
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return Properties.Resources.DisplayNameHistory;
            }
        }

        /// <summary>
        /// Описание страницы
        /// </summary>
        public string Description
        {
            get
            {
                return Properties.Resources.HistoryViewModel_Description_Reading_internal_history_of_the_monitor;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="parent"></param>
        public HistoryViewModel(BaseViewModel parent, IChanel channel, StatusViewModel status) : base(parent)
        {
            _status = status;
            // With a null channel, Channel and History stay null and no collection synchronization
            // is set up.
            if (channel == null)
                return;

            Channel = channel;

            History = new History(channel);
                            
            // This view model instance serves as the lock object whenever WPF touches
            // History.Buffer from another thread.
            BindingOperations.EnableCollectionSynchronization(History.Buffer, this);
        }

        /// <summary>
        /// Команда сброса истории событий
        /// </summary>
        public ICommand DeleteHistory
        {
            // Each get creates a new command instance bound to the handler and can-execute methods
            // below.
            get { return new DelegateCommand(OnDeleteHistory, OnCanGetDeleteHistory); }
        }

        /// <summary>
        /// Команда чтения истории событий
        /// </summary>
        public ICommand GetHistory
        {
            get { return new DelegateCommand(OnGetHistory, OnCanGetHistory); }
        }

        /// <summary>
        /// Команда записи истории событий
        /// </summary>
        public ICommand SaveHistory
        {
            get { return new DelegateCommand(OnSaveHistory, OnCanSaveHistory); }
        }

        /// <summary>
        /// Команда прерывания чтения истории событий
        /// </summary>
        public ICommand StopGetHistory
        {
            get { return new DelegateCommand(OnStop, OnCanStop); }
        }

        private bool OnCanStop()
        {
            // Stopping is allowed only while an action is running, which is the opposite of the
            // condition that read and delete require.
            return !ActionInNotProgress;
        }

        private void OnStop()
        {
            History.Abort();
        }

        private bool OnCanSaveHistory()
        {
            // Saving needs a buffer that exists and holds at least one item.
            if (History.Buffer != null && History.Buffer.Count > 0)
                return true;
            else
                return false;
        }

        private void OnSaveHistory()
        {
            CSVSave();
        }

        private void CSVSave()
        {
            SaveFileDialog sf = new SaveFileDialog();
                       
            // If the user types a name without an extension, ".CSV" is appended.
            sf.DefaultExt = ".CSV";
            sf.AddExtension = true;
            sf.Filter = "CSV file (*.CSV)|*.CSV";
            if (sf.ShowDialog() == true)
            {
                // Column headers and event labels come from a XAML resource dictionary loaded by
                // relative URI, so the export follows that dictionary's texts.
                ResourceDictionary rd = new ResourceDictionary();
                rd.Source = new Uri("../Resources/HistoryResource.xaml", UriKind.RelativeOrAbsolute);

                try
                {
                    using (StreamWriter fs = new StreamWriter(sf.FileName))
                    {
                        // Header row: date, event, channel and four data columns, each separated
                        // by "; ".
                        fs.WriteLine("{0}; {1}; {2}; {3}; {4}; {5}; {6}", rd["ColumnDate"], rd["ColumnET"], rd["ColumnChannel"], rd["ColumnD1"], rd["ColumnD2"], rd["ColumnD3"], rd["ColumnD4"]);
                        History.Buffer.ForEach(item =>
                        {
                            // Events the converter cannot map come back as "Unknown" and their
                            // rows are dropped. For example, five items with one unmapped event
                            // give the header plus four rows. Every written item needs at least
                            // four Values.
                            string s = historyStringConverter(item.Event);
                            if (s != "Unknown")
                                fs.WriteLine("{0}; {1}; {2}; {3}; {4}; {5}; {6}", item.TimeLabel, s, item.Type, item.Values[0], item.Values[1], item.Values[2], item.Values[3]);
                        });
                    }
                }
                catch (Exception e)
                {
                    // Any failure while opening or writing the file is logged and not shown to the
                    // user.
                    AddToLogFile("ERROR", e.Message);
                }
            }
        }

        private bool OnCanGetHistory()
        {
            // Reading requires a connected channel, no running action, and either no status or a
            // device mode of Normal, LongDwell, DetInMov or Calibration.
            return Channel.Status == ChanelStatus.Connected && ActionInNotProgress &&
                    (_status == null || (_status.Mode == BMode.Normal || _status.Mode == BMode.LongDwell || _status.Mode == BMode.DetInMov ||_status.Mode == BMode.Calibration)
                    );
        }

        private void OnGetHistory()
        {
            // Text shown to the user while the operation runs.
            CurrentOperation = Properties.Resources.HistoryViewModel_OnGetHistory_Reading_history___;

            RunOperation(() =>
            {
                // The bound list is emptied before the read starts, so the view clears.
                Buffer = new List<HistoryItem>();
                History.GetHistory();
            }
            , () =>
            {
                // Both callbacks publish History.Buffer, so the view shows whatever the History
                // object collected, whichever callback runs.
                Buffer = History.Buffer;
                  }
            , () =>
            {
                Buffer = History.Buffer;
            }
                );
        }

        /// <summary>
        /// Свойство, содержащее объект с данными
        /// </summary>
        public IChanel Channel
        {
            get
            {
                return _channel;
            }
            set
            {
                _channel = value;
                this.RaisePropertyChanged(() => Channel);
            }
        }

        /// <summary>
        /// Объект с историей
        /// </summary>
        public History History
        {
            get
            {
                return _history;
            }
            set
            {
                _history = value;
                this.RaisePropertyChanged(() => History);
            }
        }

        public List<HistoryItem> Buffer
        {
            get { return _buffer; }
            set
            {
                _buffer = value;
                // Assigning the same list reference again still raises PropertyChanged, which
                // makes bindings refresh.
                this.RaisePropertyChanged(() => Buffer);
            }
        }


        private bool OnCanGetDeleteHistory()
        {
            // Unlike reading, deletion is not allowed in Calibration mode. It also requires this
            // page to be active and the parent to report admin rights.
            bool res = Channel.Status == ChanelStatus.Connected && ActionInNotProgress &&
                   (_status == null || (_status.Mode == BMode.Normal || _status.Mode == BMode.LongDwell || _status.Mode == BMode.DetInMov));
            return res && Active && Parent.IsAdmin;
        }

        private void OnDeleteHistory()
        {
            RunOperation(() =>
            {
                // No follow-up callbacks are passed, so Buffer is not refreshed after the log is
                // cleared.
                History.DeleteHistory();
            }
            , null, null);
        }
        private string historyStringConverter(EventType hs)
        {
            // The resource dictionary is loaded again on every call, which during CSV export means
            // once per item.
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("../Resources/HistoryResource.xaml", UriKind.RelativeOrAbsolute);

            switch (hs)
            {
                case EventType.On: return (string)rd["EventOn"];
                case EventType.Off: return (string)rd["EventOff"];
                case EventType.Tamper: return (string)rd["EventTamper"];
                case EventType.HiBackground: return (string)rd["EventHiBackground"];
                case EventType.LowBackground: return (string)rd["EventLowBackground"];
                case EventType.Background: return (string)rd["EventBackground"];
                case EventType.AlarmBackground: return (string)rd["EventAlarmBackground"];
                case EventType.Alarm: return (string)rd["EventAlarm"];
                case EventType.Threshold: return (string)rd["EventThreshold"];
                // Every other EventType maps to "Unknown", and CSVSave uses that value as its
                // marker for skipping a row.
                default: return "Unknown";
            }
        }


        public override void Dispose()
        {
            // CanExecute is true only while an action runs, so a read still in progress is aborted
            // before disposal.
            if (StopGetHistory.CanExecute(null))
                StopGetHistory.Execute(null);

            base.Dispose(); 
        }

        public override void Abort()
        {
            if (StopGetHistory.CanExecute(null))
                StopGetHistory.Execute(null);
            base.Abort();
        }
    }


    
}
