/*
 * Feeds monitor daily-log lines to AbstractDailyEvent.NewInstance and checks the event type each
 * line's code selects, the fields taken from it, how detector masks in MDataEventSettings zero out
 * disabled channels, and how a clock-only time is placed on a date. Each line holds a leading
 * number, a code, the code's own fields, a time written HH-mm-ss.fff, then the status and tampers
 * values.
 */
using System;
using PM5000ET.Core.Daily.EventFactory;
using Xunit;

namespace PM5000RC.Tests
{
    public class DailyEventTests
    {
        /// <summary>
        /// By default every one of the eight detector bits is enabled, and the gamma and neutron
        /// masks share one value.
        /// </summary>
        private static MDataEventSettings Settings(byte enabled = 255, ushort mask = 0x0C3F)
        {
            return new MDataEventSettings { DetectorsEnabled = enabled, GammaMask = mask, NeutroneMask = mask, FloatBufferLenght = 10 };
        }

        /// <summary>
        /// The type check fails the test if NewInstance chose another event class; Settings() is
        /// used when no settings are passed.
        /// </summary>
        private static T Event<T>(string line, MDataEventSettings sett = null) where T : AbstractDailyEvent
        {
            return Assert.IsAssignableFrom<T>(AbstractDailyEvent.NewInstance(line, sett ?? Settings()));
        }

        [Fact]
        public void EachKindOfLineTurnsIntoItsEvent()
        {
            var now = DateTime.Now;
            var time = now.ToString("HH-mm-ss.fff");
            var gb = Event<BackgroundEvent>("1,GB,10,20,30,40," + time + ",5,3");
            Assert.Equal(TypeChanel.Gamma, gb.TypeChanel);
            // Four readings 10, 20, 30 and 40 add three derived values: the total 100, the first
            // pair 10+20=30 and the second pair 30+40=70.
            Assert.Equal(new double[] { 10, 20, 30, 40, 100, 30, 70 }, gb.Values);
            Assert.Equal(5u, gb.Status);
            Assert.Equal(3u, gb.Tampers);
            // The line carries the time to the millisecond but no date, so the event must land
            // within a millisecond of the moment it was written.
            Assert.InRange((gb.TimeLabel - now).TotalMilliseconds, -1, 1);

            // The first letter of the code chooses gamma (G) or neutron (N).
            Assert.Equal(TypeChanel.Neutrone, Event<AlarmEvent>("2,NA,1,2,3,4," + time + ",0,0").TypeChanel);
            Event<AlarmEvent>("2,GE,1,2,3,4," + time + ",0,0");
            Event<OCCEvent>("3,GS,1,2,3,4," + time + ",0,0");
            Event<OCCEvent>("3,NP,1,2,3,4," + time + ",0,0");
            Event<HiBackgroundEvent>("4,NH,1,2,3,4," + time + ",0,0");
            Event<LoBackgroundEvent>("5,GL,1,2,3,4," + time + ",0,0");
            // Values[3] of a WNC event is the fourth reading, and Values[4] of a WGM event is the
            // total 1+2+3+4=10.
            Assert.Equal(4, Event<WCaliberEvent>("6,WNC,1,2,3,4," + time + ",0,0").Values[3]);
            Assert.Equal(10, Event<WMeasureEvent>("7,WGM,1,2,3,4," + time + ",0,0").Values[4]);
            Assert.Equal(TypeChanel.Neutrone, Event<WAlarmEvent>("8,WNA,1,2,3,4," + time + ",0,0").TypeChanel);

            Assert.Equal(42u, Event<GXDailyEvent>("9,GX,42," + time + ",0,0").CarCounter);
            Assert.Equal(12.5, Event<SPDailyEvent>("10,SP,12.5," + time + ",0,0").Speed);
            Assert.Equal(new[] { 21.5, 30 }, Event<DTDailyEvent>("11,DT,21.5,30," + time + ",0,0").Temperatures);
            // TT, TC, VA and TA carry no fields of their own, only the time, status and tampers.
            Event<TTDailyEvent>("12,TT," + time + ",0,0");
            Event<TCDailyEvent>("12,TC," + time + ",0,0");
            Event<VADailyEvent>("12,VA," + time + ",0,0");
            Event<TADailyEvent>("12,TA," + time + ",0,0");

            var ws = Event<WSDailyEvent>("13,WS,4,2,50,90," + time + ",0,0");
            // A state of 4 maps to Halt and a process of 2 to Measurement.
            Assert.Equal(StateLDS.Halt, ws.State);
            Assert.Equal(LDSProcess.Measurement, ws.Process);
            Assert.Equal(50, ws.Percent);
            Assert.Equal(90, ws.RemainTime);

            var fat = Event<FATDailyEvent>("14,FAT,7,2,1," + time + ",0,0");
            Assert.Equal(new[] { 7, 2, 1 }, new[] { fat.OccNum, fat.GAlarmNum, fat.NAlarmNum });

            var wd = Event<WDDailyEvent>("15,WD,5,100,0," + time + ",0,0");
            Assert.Equal(5, wd.Addr);
            Assert.Equal(100, wd.Percent);
            Assert.Equal(WDState.Ok, wd.State);

            var det = Event<DETDailyEvent>("16,DET,1,2,0,3," + time + ",0,0");
            // Codes 1, 2, 0 and 3 map to Ok, Error, Disabled and NotAnswer, and the result at
            // index 3 carries address 3.
            Assert.Equal(new[] { DETStatus.Ok, DETStatus.Error, DETStatus.Disabled, DETStatus.NotAnswer }, Array.ConvertAll(det.Result, r => r.Status));
            Assert.Equal(3, det.Result[3].Address);

            // DEt differs from DET only in case, yet the two codes give different event types.
            Assert.Equal(75, Event<DetProgressDailyEvent>("17,DEt,75," + time + ",0,0").Percent);
            Assert.Equal(25, Event<ClbProgressDailyEvent>("18,CLB,25," + time + ",0,0").Percent);

            // An unknown code gives null rather than an exception.
            Assert.Null(AbstractDailyEvent.NewInstance("19,ZZ,1," + time + ",0,0", Settings()));
        }

        [Fact]
        public void DisabledDetectorsReadZeroAndTheDetectorStateLineSetsTheMask()
        {
            var time = DateTime.Now.ToString("HH-mm-ss.fff");
            var sett = Settings();
            // 48 is binary 110000, with bits 4 and 5 set.
            var ds = Event<DSDailyEvent>("1,DS,48," + time + ",0,0", sett);
            Assert.Equal(48, ds.DetectorsMask);
            // The DS event writes its mask into the settings it was parsed with, so later lines
            // parsed with sett follow that mask.
            Assert.Equal(48, sett.DetectorsEnabled);

            // Neutron detectors 1 and 2 (addresses 4 and 5) are enabled, gamma none.
            Assert.Equal(new double[] { 0, 0, 0, 0, 0, 0, 0 }, Event<MDataEvent>("2,GB,10,20,30,40," + time + ",0,0", sett).Values);
            // The two enabled neutron detectors keep the first two readings, 10 and 20, and the
            // rest read 0, so the total is 30, the first pair 30 and the second pair 0.
            Assert.Equal(new double[] { 10, 20, 0, 0, 30, 30, 0 }, Event<MDataEvent>("3,NB,10,20,30,40," + time + ",0,0", sett).Values);
        }

        [Fact]
        public void ALineTimeIsTakenOnTheNearestDay()
        {
            // Offsets of five and seven hours either way cross into the previous or next day when
            // the test runs near midnight.
            foreach (var label in new[] { DateTime.Now.AddHours(-5), DateTime.Now.AddHours(5), DateTime.Now.AddHours(-7), DateTime.Now.AddHours(7) })
            {
                var ev = Event<GXDailyEvent>("1,GX,1," + label.ToString("HH-mm-ss.fff") + ",0,0");
                // The line holds only the clock time, so the event must choose the date that puts
                // the label nearest to now.
                Assert.True(Math.Abs((ev.TimeLabel - label).TotalSeconds) < 1);
            }
        }
    }
}
