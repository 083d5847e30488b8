using System;
using System.Globalization;
using System.Linq;

namespace PM5000ET.Core.Daily.EventFactory
{
    /// <summary>
    /// Vehicle passes: the occupancy counter.
    /// </summary>
    public class GXDailyEvent : AbstractDailyEvent
    {
        public GXDailyEvent(string daily) : base(daily)
        {
            CarCounter = UInt32.Parse(_splittedDaily[2]);
        }

        public UInt32 CarCounter { get; private set; }
    }

    /// <summary>
    /// Speed of the last vehicle, km/h.
    /// </summary>
    public class SPDailyEvent : AbstractDailyEvent
    {
        public SPDailyEvent(string daily) : base(daily)
        {
            Speed = double.Parse(_splittedDaily[2], CultureInfo.InvariantCulture);
        }

        public double Speed { get; private set; }
    }

    /// <summary>
    /// Temperatures of the monitor's sensors, as many as the line holds, °C.
    /// </summary>
    public class DTDailyEvent : AbstractDailyEvent
    {
        public DTDailyEvent(string daily) : base(daily)
        {
            Temperatures = _splittedDaily.Skip(2).Take(_splittedDaily.Length - 5)
                .Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        }

        public double[] Temperatures { get; private set; }
    }

    public class TTDailyEvent : AbstractDailyEvent
    {
        public TTDailyEvent(string daily) : base(daily) { }
    }

    public class TCDailyEvent : AbstractDailyEvent
    {
        public TCDailyEvent(string daily) : base(daily) { }
    }

    public class VADailyEvent : AbstractDailyEvent
    {
        public VADailyEvent(string daily) : base(daily) { }
    }

    public class TADailyEvent : AbstractDailyEvent
    {
        public TADailyEvent(string daily) : base(daily) { }
    }

    /// <summary>
    /// The detectors present and enabled (bits as MDataEventSettings.DetectorsEnabled); later data
    /// lines are read with this mask.
    /// </summary>
    public class DSDailyEvent : AbstractDailyEvent
    {
        public DSDailyEvent(string daily, MDataEventSettings sett) : base(daily)
        {
            DetectorsMask = byte.Parse(_splittedDaily[2]);
            sett.DetectorsEnabled = DetectorsMask;
        }

        public byte DetectorsMask { get; private set; }
    }

    /// <summary>
    /// Long dwell state: its process, the percent done and the seconds left.
    /// </summary>
    public class WSDailyEvent : AbstractDailyEvent
    {
        public WSDailyEvent(string daily) : base(daily)
        {
            State = (StateLDS)int.Parse(_splittedDaily[2]);
            Process = (LDSProcess)int.Parse(_splittedDaily[3]);
            Percent = int.Parse(_splittedDaily[4]);
            RemainTime = int.Parse(_splittedDaily[5]);
        }

        public StateLDS State { get; private set; }
        public LDSProcess Process { get; private set; }
        public int Percent { get; private set; }
        public int RemainTime { get; private set; }
    }

    /// <summary>
    /// False alarm test counters: occupancies, gamma and neutron alarms.
    /// </summary>
    public class FATDailyEvent : AbstractDailyEvent
    {
        public FATDailyEvent(string daily) : base(daily)
        {
            OccNum = int.Parse(_splittedDaily[2]);
            GAlarmNum = int.Parse(_splittedDaily[3]);
            NAlarmNum = int.Parse(_splittedDaily[4]);
        }

        public int OccNum { get; private set; }
        public int GAlarmNum { get; private set; }
        public int NAlarmNum { get; private set; }
    }

    /// <summary>
    /// Firmware rewriting of one detector: its address, the percent written and the state.
    /// </summary>
    public class WDDailyEvent : AbstractDailyEvent
    {
        public WDDailyEvent(string daily) : base(daily)
        {
            Addr = byte.Parse(_splittedDaily[2]);
            Percent = int.Parse(_splittedDaily[3]);
            State = (WDState)int.Parse(_splittedDaily[4]);
        }

        public byte Addr { get; private set; }
        public int Percent { get; private set; }
        public WDState State { get; private set; }
    }

    /// <summary>
    /// The result of the detector test for one detector address.
    /// </summary>
    public class DETResult
    {
        public byte Address { get; set; }
        public DETStatus Status { get; set; }
    }

    /// <summary>
    /// Detector test results, one status a detector address from 0.
    /// </summary>
    public class DETDailyEvent : AbstractDailyEvent
    {
        public DETDailyEvent(string daily) : base(daily)
        {
            Result = _splittedDaily.Skip(2).Take(_splittedDaily.Length - 5)
                .Select((x, i) => new DETResult { Address = (byte)i, Status = (DETStatus)int.Parse(x) }).ToArray();
        }

        public DETResult[] Result { get; private set; }
    }

    /// <summary>
    /// Progress of the detector test, percent.
    /// </summary>
    public class DetProgressDailyEvent : AbstractDailyEvent
    {
        public DetProgressDailyEvent(string daily) : base(daily)
        {
            Percent = int.Parse(_splittedDaily[2]);
        }

        public int Percent { get; private set; }
    }

    /// <summary>
    /// Progress of the calibration, percent.
    /// </summary>
    public class ClbProgressDailyEvent : AbstractDailyEvent
    {
        public ClbProgressDailyEvent(string daily) : base(daily)
        {
            Percent = int.Parse(_splittedDaily[2]);
        }

        public int Percent { get; private set; }
    }
}
