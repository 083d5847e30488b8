/*
 * Shows live detector values for the gamma and neutron channels of a daily file and keeps the
 * opened profile rows in the connection settings. The constructor builds one row per detector
 * reported by Commands._detectors, plus three sum rows per channel. It then marks the rows saved
 * as profiles and subscribes to the daily file's data events. Rows call AddProfile and
 * RemoveProfile, which rebuild the settings' profile list from the open profile views. Each data
 * event overwrites the values and alarm flags of one channel's rows.
 */
using LightMVVM.ViewModels;
using PM5000ET.Core;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;
using PM5000ET.Core.Interfaces;
using PM5000RC.Properties;
using PM5000RC.ViewModels.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PM5000RC.ViewModels
{
    public class OnlineViewModel : BaseViewModel
    {
        private DailyFile _daily;
        private ObservableCollection<DetVal> _gValues;
        private ObservableCollection<DetVal> _nValues;
        private ObservableCollection<ProfileViewModel> _profiles;
        /// <summary>
        /// Its Profiles list stores open profiles as codes: gamma row indexes as they are, and
        /// neutron row indexes plus 7.
        /// </summary>
        private AbstractConnectionSettings _currentSettings;

        public OnlineViewModel(BaseViewModel parent, DailyFile daily, AbstractConnectionSettings cs) : base(parent)
        {
            this.Daily = daily;
            _currentSettings = cs;
            var detectors = PM5000ET.Core.Commands._detectors;
            var markedProfiles = _currentSettings.Profiles;
            // Detector numbers of 3 or less are gamma detectors and keep their number as the row
            // index; three sum rows with indexes 4, 5 and 6 follow.
            if (detectors.Any(x => x <= 3))
            {
                var d = detectors.Where(x => x <= 3).Select(gd => new DetVal() { Index = gd, Value = 0, Name = string.Format(Resources.MonitorDetectorName + " {0}", gd), AddProfile = AddProfile, RemoveProfile = RemoveProfile,Type = TypeChanel.Gamma});
                GValues = new ObservableCollection<DetVal>(d) {new DetVal() {Name = Resources.MonitorSumName + " 1", Value = 0, Index = 4, AddProfile = AddProfile, RemoveProfile = RemoveProfile,Type = TypeChanel.Gamma }, new DetVal() {Name = Resources.MonitorSumName + " 2", Value = 0, Index = 5, AddProfile = AddProfile, RemoveProfile = RemoveProfile, Type = TypeChanel.Gamma}, new DetVal() {Name = Resources.MonitorSumName + " 3", Value = 0, Index = 6, AddProfile = AddProfile, RemoveProfile = RemoveProfile, Type = TypeChanel.Gamma}};

            }
            if (detectors.Any(x => x > 3))
            {
                // Numbers above 3 are neutron detectors, shifted down by 4 for both index and
                // name, so detector 6 becomes row index 2, named with 2. The same three sum rows
                // with indexes 4 to 6 follow.
                var d = detectors.Where(x => x > 3).Select(gd => new DetVal() {Index = gd - 4, Value = 0, Name = string.Format(Resources.MonitorDetectorName + " {0}", gd - 4),AddProfile = AddProfile, RemoveProfile = RemoveProfile, Type = TypeChanel.Neutrone});
                NValues = new ObservableCollection<DetVal>(d) { new DetVal() { Name = Resources.MonitorSumName + " 1", Value = 0, Index = 4, AddProfile = AddProfile, RemoveProfile = RemoveProfile, Type = TypeChanel.Neutrone }, new DetVal() { Name = Resources.MonitorSumName + " 2", Value = 0, Index = 5, AddProfile = AddProfile, RemoveProfile = RemoveProfile, Type = TypeChanel.Neutrone }, new DetVal() { Name = Resources.MonitorSumName + " 3", Value = 0, Index = 6, AddProfile = AddProfile, RemoveProfile = RemoveProfile, Type = TypeChanel.Neutrone } };
            }
            // A profile list exists only if at least one channel has rows; without it, AddProfile
            // and RemoveProfile do nothing.
            if (GValues != null || NValues != null)
                Profiles = new ObservableCollection<ProfileViewModel>();

            // Decodes saved codes: a code of 6 or less selects the gamma row with that index, and
            // a higher code selects the neutron row at code minus 7, so code 9 marks neutron row
            // 2. Codes with no matching row are skipped, and each code is removed as it is read,
            // leaving the list empty.
            if (markedProfiles != null)
                while (markedProfiles.Any())
                {
                    if (markedProfiles[0] <= 6)
                    {
                        var det = GValues?.FirstOrDefault(x => x.Index == markedProfiles[0]);
                        if (det != null) det.Selected = true;
                    }
                    else
                    {
                        var det = NValues?.FirstOrDefault(x => x.Index == markedProfiles[0] - 7);
                        if (det != null) det.Selected = true;
                    }
                    markedProfiles.RemoveAt(0);
                }
                


            // Removed again in Dispose before the rows are disposed.
            Daily.OnGetData += _daily_OnGetData;
        }

        /// <summary>
        /// Opens a profile view for the row's channel and index, then rewrites the settings' list
        /// from all open profiles in order. Gamma sum 2 (index 5) gives code 5, and neutron row 1
        /// gives 8.
        /// </summary>
        private void AddProfile(DetVal det)
        {
            if (Profiles == null) return;
            Profiles.Add(new ProfileViewModel(this, Daily,det.Type, det.Index, det.Name));
            var list = new List<int>();
            foreach (ProfileViewModel p in Profiles)
            {
                if (p.RChannel == TypeChanel.Gamma)
                    list.Add(p.Index);
                else   
                    list.Add(p.Index +7);

            }
            _currentSettings.Profiles = list;

        }

        private void RemoveProfile(DetVal det)
        {
            if (Profiles == null) return;
            // Removes the first profile matching both index and channel; First throws if none
            // matches, so the row must have been added before.
            Profiles.Remove(Profiles.First(x => x.Index == det.Index && x.RChannel==det.Type));
            var list = new List<int>();
            foreach (ProfileViewModel p in Profiles)
            {
                if (p.RChannel == TypeChanel.Gamma)
                    list.Add(p.Index);
                else
                    list.Add(p.Index + 7);

            }
            _currentSettings.Profiles = list;
        }

        private void _daily_OnGetData(object o, AbstractDailyEvent abstractDailyEvent)
        {

            // Only MDataEvent instances are handled; other daily events return at once.
            var mdata = abstractDailyEvent as MDataEvent;
            if (mdata == null)
                return;

            switch (mdata.TypeChanel)
            {
                case TypeChanel.Gamma:
                    // A channel without detectors has no rows.
                    if (GValues == null) break;
                    foreach (var detVal in GValues)
                    {
                        // A row's Index is also its position in Values and in the gamma alarm mask
                        // table, so sum rows read positions 4 to 6. The row alarms when Status
                        // ANDed with that mask is greater than zero.
                        detVal.Value = mdata.Values[detVal.Index];
                        detVal.Alarm = (mdata.Status & OnlineGeneralViewModel.ALARM_INDEX_GAMMA[detVal.Index]) > 0;
                    }
                   
                    break;
                case TypeChanel.Neutrone:
                    if (NValues == null) break;
                    foreach (var detVal in NValues)
                    {
                        // Same mapping for neutron rows, using the neutron mask table.
                        detVal.Value = mdata.Values[detVal.Index];
                        detVal.Alarm = (mdata.Status & OnlineGeneralViewModel.ALARM_INDEX_NEUTRON[detVal.Index]) > 0;
                    }
                    break;
            }
            
        }
        public override string DisplayName => "Online";

        /// <summary>
        /// True only while the daily file's channel exists and reports Connected.
        /// </summary>
        public override bool Enabled => Daily.Channel != null && Daily.Channel.Status==ChanelStatus.Connected;

        public DailyFile Daily
        {
            get { return _daily; }
            set
            {

                _daily = value;
                RaisePropertyChanged(() => Daily);
            }
        }

        public ObservableCollection<DetVal> GValues
        {
            get
            {
                return _gValues;
            }
            set
            {
                _gValues = value;
                RaisePropertyChanged(() => GValues);
            }
        }

        public ObservableCollection<DetVal> NValues
        {
            get
            {
                return _nValues;
            }
            set
            {
                _nValues = value;
                RaisePropertyChanged(() => NValues);
            }
        }

        public ObservableCollection<ProfileViewModel> Profiles
        {
            get
            {
                return _profiles;
            }
            set
            {
                _profiles = value;
                RaisePropertyChanged(() => Profiles);
            }
        }

        public override void Dispose()
        {
            // The data event is unsubscribed first, so no update reaches rows while they are
            // disposed and cleared.
            if (Daily != null)
                Daily.OnGetData -= _daily_OnGetData;
            if (Profiles!=null)
                foreach (var p in Profiles)
                {
                    p.Dispose();
                }
            if (GValues != null)
                foreach (var p in GValues)
                {
                    p.Dispose();
                }
            if (NValues != null)
                foreach (var p in NValues)
                {
                    p.Dispose();
                }

            Profiles = null;
            GValues = null;
            NValues = null;
            Daily = null;
            
            base.Dispose();
        }
    }
}
