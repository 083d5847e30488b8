using System;

namespace PM5000ET.Core.Daily.EventFactory
{
    /// <summary>
    /// Base for one daily log line; the last three fields are always time, status and tampers.
    /// </summary>
    public abstract class AbstractDailyEvent
    {
        protected DateTime _timeLabel;
        protected UInt32 _number;
        protected UInt32 _status;
        protected UInt32 _tampers;
        protected string _dailyString;
        protected string[] _splittedDaily;

        public DateTime TimeLabel
        {
            get { return _timeLabel; }
        }

        public UInt32 Number
        {
            get { return _number; }
        }

        public UInt32 Status
        {
            get { return _status; }
        }

        public UInt32 Tampers
        {
            get { return _tampers; }
        }

        public string DailyString
        {
            get { return _dailyString; }
        }

        protected AbstractDailyEvent(string daily)
        {
            _dailyString = daily;
            _splittedDaily = daily.Split(',');
            _status = UInt32.Parse(_splittedDaily[_splittedDaily.Length - 2]);
            _tampers = UInt32.Parse(_splittedDaily[_splittedDaily.Length - 1]);
            // The line has only a time of day, so it is given today's date.
            var dt = DateTime.ParseExact(_splittedDaily[_splittedDaily.Length - 3], "HH-mm-ss.fff",null);
            var diff = DateTime.Now - dt;
            // Moves the time to the nearest day: e.g. 23:50 read at 00:10 is 23h40m ahead of now
            // and becomes yesterday's.
            if(diff > TimeSpan.FromHours(12))
                dt += TimeSpan.FromDays(1);
            else if(diff < TimeSpan.FromHours(-12))
                dt -= TimeSpan.FromDays(1);
            _timeLabel = dt;
        }

        /// <summary>
        /// A daily line is comma-separated: sequence number, code, the code's own fields, then time
        /// (HH-mm-ss.fff), status word and tampers. The code's own fields:
        /// <list type="bullet">
        /// <item>GA GE NA NE GS GP NS NP GH GL NH NL GB NB, WGC WNC WGM WNM WGA WNA (MDataEvent):
        /// detectors 1-4 of the channel (G gamma, N neutron); the sums come from the masks.</item>
        /// <item>GX: occupancy counter. SP: speed. DT: one temperature a sensor.</item>
        /// <item>DS: enabled detectors mask (bits 0-7 = addresses 0..7).</item>
        /// <item>WS: StateLDS, LDSProcess, percent, seconds left.</item>
        /// <item>FAT: occupancies, gamma alarms, neutron alarms.</item>
        /// <item>WD: detector address, percent, WDState.</item>
        /// <item>DET: one DETStatus a detector address from 0. DEt and CLB: percent.</item>
        /// <item>TT TC VA TA: none.</item>
        /// </list>
        /// Example: "17,GB,120,118,0,0,10-15-02.250,0,0".
        /// </summary>
        public static AbstractDailyEvent NewInstance(string daily,MDataEventSettings sett)
        {
            var ss = daily.Split(',');
            // The second field selects the event type; unknown codes give null and are skipped.
            switch (ss[1])
            {
                case "GA":
                case "GE":
                    return new AlarmEvent(daily,TypeChanel.Gamma,sett);                
                case "NA":
                case "NE":
                    return new AlarmEvent(daily,TypeChanel.Neutrone,sett);
                case "GS":
                case "GP":
                    return new OCCEvent(daily,TypeChanel.Gamma,sett);
                case "NS":
                case "NP":
                    return new OCCEvent(daily,TypeChanel.Neutrone,sett);
                case "GH":
                    return new HiBackgroundEvent(daily, TypeChanel.Gamma, sett);
                case "GL":
                    return new LoBackgroundEvent(daily, TypeChanel.Gamma, sett);
                case "NH":
                    return new HiBackgroundEvent(daily, TypeChanel.Neutrone, sett);
                case "NL":
                    return new LoBackgroundEvent(daily, TypeChanel.Neutrone, sett);
                case "GB":
                    return new BackgroundEvent(daily, TypeChanel.Gamma, sett);
                case "NB":
                    return new BackgroundEvent(daily, TypeChanel.Neutrone, sett);

                case "GX":
                    return new GXDailyEvent(daily);
                case "SP":
                    return new SPDailyEvent(daily);
                case "DT":
                    return new DTDailyEvent(daily);
                case "TT":
                    return new TTDailyEvent(daily);
                case "TC":
                    return new TCDailyEvent(daily);
                case "VA":
                    return new VADailyEvent(daily);
                case "TA":
                    return new TADailyEvent(daily);
                case "DS":
                    return new DSDailyEvent(daily, sett);                
                case "WGC":
                    return new WCaliberEvent(daily, TypeChanel.Gamma, sett);
                case "WNC":
                    return new WCaliberEvent(daily, TypeChanel.Neutrone, sett);
                case "WGM":
                    return new WMeasureEvent(daily, TypeChanel.Gamma, sett);
                case "WNM":
                    return new WMeasureEvent(daily, TypeChanel.Neutrone, sett);
                case "WGA":
                    return new WAlarmEvent(daily, TypeChanel.Gamma, sett);
                case "WNA":
                    return new WAlarmEvent(daily, TypeChanel.Neutrone, sett);                
                case "WS":
                    return new WSDailyEvent(daily);
                case "FAT":
                    return new FATDailyEvent(daily);
                case "WD":
                    return new WDDailyEvent(daily);
                case "DET":
                    return new DETDailyEvent(daily);
                case "DEt":
                    return new DetProgressDailyEvent(daily);
                case "CLB":
                    return new ClbProgressDailyEvent(daily);
            }
            return null;
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
