/*
 * Event kinds numbered implicitly, On 0 through Unknown 9; reordering changes values.
 */
namespace PM5000ET.Core
{
    public enum EventType
    {
        On,
        Off,
        Tamper,
        HiBackground,
        LowBackground,
        Background,
        AlarmBackground,
        Alarm,
        Threshold,
        Unknown
    }
}
