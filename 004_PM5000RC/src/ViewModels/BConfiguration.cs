using PM5000ET.Core;

namespace PM5000RC.ViewModels
{
    /// <summary>
    /// One parameter table of the monitor: the file it is loaded from, the unit's address, its name
    /// and the settings group it is shown in.
    /// </summary>
    public class BConfiguration
    {
        public byte Address { get; set; }
        public ECategory Modul { get; set; }
        public ECategory Category { get; set; }
        public string Name { get; set; }
        public string Filename { get; set; }
    }
}
