namespace PM5000ET.Core.Types
{
    /// <summary>
    /// Adds no members; all behaviour comes from DetectorMaskValue.
    /// </summary>
    public class PortValue : DetectorMaskValue
    {
    }
}
