/*
 * Holds a 16-bit version number as an ICustomType. SetValue, ReadXml, GetArgument and WriteXml use
 * the plain decimal form, while ToString reads the hexadecimal digits as a version with two
 * decimals. The Value setter has no equality check, so every assignment raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class VersionValue : ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
        private ushort _value;
        private bool _isModified;

        public object Value
        {
            get { return _value; }
            // Unboxing needs a boxed ushort exactly; a boxed int or a string throws
            // InvalidCastException.
            set { _value = (ushort)value; OnPropertyChanged(); }
        }

        public object RowTag { get; set; }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            Value = ushort.Parse(reader.ReadElementString());
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Value", Value.ToString());
        }

        public bool Verify()
        {
            return true;
        }

        public string GetArgument()
        {
            return Value.ToString();
        }

        public void SetValue(string str)
        {
            // Parses decimal, so "291" stores 291 (0x123); text outside 0 to 65535 throws
            // OverflowException.
            Value = ushort.Parse(str);
        }

        public bool IsModified
        {
            get { return _isModified; }
            set { _isModified = value; OnPropertyChanged(); }
        }

        public override string ToString()
        {
            // Example: 291 is 0x123, so value is "123", val is 1.23 and the result is "v.1.23"; a
            // hex digit A to F makes double.Parse throw FormatException.
            var value = _value.ToString("X");
            var val = double.Parse(value) / 100;
            // Forces a dot separator so the output ignores the current culture.
            var info = new NumberFormatInfo { NumberDecimalSeparator = "." };
            return string.Format(info, "v.{0:0.00}", val);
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
