using System;
using System.Collections.Generic;

namespace PM5000ET.Core.Daily.EventFactory
{
    /// <summary>
    /// What DailyFile knows of the monitor when it turns lines into data events: the enabled
    /// detectors (bits 0-3 gamma 1-4, bits 4-7 neutron 1-4, as detector addresses 0..7) and the
    /// algorithm masks P32 and P33 that build the three sums (bits 0-3 sum 1, 4-7 sum 2, 8-11 sum 3,
    /// one bit a detector).
    /// </summary>
    public class MDataEventSettings
    {
        public int FloatBufferLenght { get; set; }
        public byte DetectorsEnabled { get; set; }
        public ushort GammaMask { get; set; }
        public ushort NeutroneMask { get; set; }
        /// <summary>
        /// Scan sample interval, in milliseconds.
        /// </summary>
        public int IntervalTime { get; set; }
        public List<double[]> FloatBufferGamma { get; set; }
        public List<double[]> FloatBufferNeutrone { get; set; }
    }

    /// <summary>
    /// A data line of one channel: Values holds detectors 1-4 (0..3), a disabled detector reading 0,
    /// then sums 1-3 (4..6) of the detectors that the channel's algorithm mask names.
    /// </summary>
    public class MDataEvent : AbstractDailyEvent
    {
        private readonly TypeChanel _typeChanel;
        private readonly double[] _values = new double[7];

        public MDataEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily)
        {
            _typeChanel = type;
            var shift = type == TypeChanel.Gamma ? 0 : 4;
            var mask = type == TypeChanel.Gamma ? sett.GammaMask : sett.NeutroneMask;
            for (int d = 0; d < 4; d++)
                if ((sett.DetectorsEnabled & (1 << (d + shift))) != 0)
                    _values[d] = double.Parse(_splittedDaily[2 + d], System.Globalization.CultureInfo.InvariantCulture);
            for (int s = 0; s < 3; s++)
                for (int d = 0; d < 4; d++)
                    if ((mask & (1 << (s * 4 + d))) != 0)
                        _values[4 + s] += _values[d];
        }

        public TypeChanel TypeChanel
        {
            get { return _typeChanel; }
        }

        public double[] Values
        {
            get { return _values; }
        }
    }

    public class AlarmEvent : MDataEvent
    {
        public AlarmEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily, type, sett) { }
    }

    public class OCCEvent : MDataEvent
    {
        public OCCEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily, type, sett) { }
    }

    public class HiBackgroundEvent : MDataEvent
    {
        public HiBackgroundEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily, type, sett) { }
    }

    public class LoBackgroundEvent : MDataEvent
    {
        public LoBackgroundEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily, type, sett) { }
    }

    public class BackgroundEvent : MDataEvent
    {
        public BackgroundEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily, type, sett) { }
    }

    /// <summary>
    /// Long dwell calibration (background) result; Values 0..4 are read.
    /// </summary>
    public class WCaliberEvent : MDataEvent
    {
        public WCaliberEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily, type, sett) { }
    }

    /// <summary>
    /// Long dwell measured values; Values 0..4 are read.
    /// </summary>
    public class WMeasureEvent : MDataEvent
    {
        public WMeasureEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily, type, sett) { }
    }

    /// <summary>
    /// Long dwell measured values in alarm; the alarm bits are in the status word.
    /// </summary>
    public class WAlarmEvent : MDataEvent
    {
        public WAlarmEvent(string daily, TypeChanel type, MDataEventSettings sett) : base(daily, type, sett) { }
    }
}
