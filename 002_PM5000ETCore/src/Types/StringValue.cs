/*
 * Holds a string as an ICustomType with no conversion: SetValue and ReadXml store the text as is,
 * and GetArgument, WriteXml and ToString return it unchanged. Unlike IPAddressValue, changing
 * Value raises PropertyChanged but never touches RowTag.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class StringValue : ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
        private string _value;
        private bool _isModified;

        public object Value
        {
            get { return _value; }
            // Compares string contents, so assigning equal text raises no event; a non-string
            // value that reaches the (string) cast throws InvalidCastException.
            set { if (_value == value as string) return; _value = (string)value; OnPropertyChanged(); }
        }

        public object RowTag { get; set; }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            // Reads the wrapper, its one child element's text (an empty child gives an empty
            // string), then the end tag.
            Value = reader.ReadElementString();
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Value", _value);
        }

        public bool Verify()
        {
            // Any text, including null, is accepted.
            return true;
        }

        public string GetArgument()
        {
            return _value;
        }

        public void SetValue(string str)
        {
            Value = str;
        }

        public bool IsModified
        {
            get { return _isModified; }
            set { _isModified = value; OnPropertyChanged(); }
        }

        public override string ToString()
        {
            // Returns the raw field, so a null value stays null rather than becoming an empty
            // string.
            return _value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
