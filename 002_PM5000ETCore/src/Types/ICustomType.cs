using System.Xml.Serialization;
using System.ComponentModel;

namespace PM5000ET.Core.Types
{
    /// <summary>
    /// Text enters through SetValue and leaves through GetArgument; Verify reports whether the held
    /// value is acceptable. As XmlSerializer does, ReadXml is handed the reader on the wrapper
    /// element and reads it whole, while WriteXml writes only the content.
    /// </summary>
    public interface ICustomType : IXmlSerializable , INotifyPropertyChanged
    {
        object Value { get; set; }
        object RowTag { get; set; }
        bool Verify();
        string GetArgument();
        void SetValue(string str);
        bool IsModified { get; set; }
    }
}
