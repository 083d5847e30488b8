/*
 * Five enumerations whose members carry explicit numbers starting at zero, so casting a member to
 * int, or an int code back, gives a fixed value independent of member order.
 */
namespace PM5000ET.Core.Daily.EventFactory
{
    public enum TypeChanel
    {
        Gamma = 0,
        Neutrone = 1
    }

    public enum WDState
    {
        Ok = 0,
        Proc = 1,
        Er = 2
    }

    public enum DETStatus
    {
        Disabled = 0,
        Ok = 1,
        Error = 2,
        NotAnswer = 3,
    }

    public enum StateLDS
    {
        Wait = 0,
        Ready = 1,
        Alarm = 2,
        Error = 3,
        Halt = 4
    }

    public enum LDSProcess
    {
        None = 0,
        Calibration = 1,
        Measurement = 2
    }
}
