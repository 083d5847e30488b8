/*
 * Holds an on/off setting that binds to the UI, round-trips through XML as "True"/"False" and
 * becomes "1" or "0" as a command argument. SetValue and ReadXml both assign through the Value
 * setter, which raises PropertyChanged only when the flag actually changes.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class BoolValue : ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
    

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == (bool)value)
                    return;

                _value = (bool)value;
                OnPropertyChanged();
            }
        }

        public object RowTag { get; set; }
        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            // bool.Parse ignores case and surrounding whitespace, so it reads back the
            // "True"/"False" text that WriteXml writes; any other text throws FormatException.
            Value = bool.Parse(reader.ReadElementString());
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("Value", Value.ToString());
        }

        public bool Verify()
        {
            return true;
        }

        public string GetArgument()
        {
            return _value ? "1" : "0";
        }

        public void SetValue(string str)
        {
            // Only the exact string "1" gives true. "0", "true", an empty string and null all give
            // false, so this does not accept the same text as bool.Parse in ReadXml.
            Value = str == "1";
        }

        private bool _value;
        private bool _isModified;

        public bool IsModified
        {
            get
            {
                return _isModified;
            }
            set
            {
                _isModified = value;
                // Raises PropertyChanged even when the flag is set to the value it already has,
                // unlike the Value setter.
                OnPropertyChanged();
            }
        }
        public override string ToString()
        {
            return Value.ToString();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
