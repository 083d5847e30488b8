/*
 * Event categories numbered implicitly in declaration order, General 0 to Detector 5.
 */
namespace PM5000ET.Core
{
    public enum ECategory
    {
        General,
        Camera,
        Alarm,
        Cas,
        Network,
        Detector
    }
}
