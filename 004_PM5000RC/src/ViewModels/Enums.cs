/*
 * Holds three enumerations; every non-zero BMode value is a single distinct bit, and alarm values
 * combine bitwise.
 */
namespace PM5000RC.ViewModels
{
    public enum BMode
    {
        Normal          = 0x0000,
        LongDwell       = 0x4000,
        Calibration     = 0x0008,
        FalseTest       = 0x20000,
        DetectorsRewrite= 0x80000,
        DetectorTest    = 0x10000,
        DetInMov        = 0x40000,
    };

    public enum AlarmType
    {
        NoAlarm     = 0x0,
        GAlarm      = 0x01,
        NAlarm      = 0x02,
        /// <summary>
        /// Equals GAlarm | NAlarm (0x01 | 0x02 = 0x03).
        /// </summary>
        GNAlarm     = 0x03,
    };

    public enum EChannels
    {
        TCP = 0x0,
        /// <summary>
        /// Implicitly 1.
        /// </summary>
        RS232,
    }
}
