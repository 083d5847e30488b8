/*
 * Wraps a BaudRates enum setting so it can be edited through data binding, saved to and loaded
 * from XML, and turned into a command argument. SetValue and ReadXml both write through the Value
 * setter, so a real change raises PropertyChanged and writing the same value again raises nothing.
 * The argument text is the enum's integer value, while the XML text is its name.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class BaudRateValue : ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
    

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The object is unboxed to BaudRates here, so an object that cannot be unboxed to
                // it throws InvalidCastException before anything is stored.
                if (_value == (BaudRates) value)
                    return;

                _value = (BaudRates)value;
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
            // Enum.Parse accepts the member name that WriteXml writes and also a numeric string;
            // any other text throws ArgumentException.
            Value = Enum.Parse(typeof (BaudRates), reader.ReadElementString());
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
            // The enum's underlying integer as decimal text, which is the same form SetValue reads
            // back.
            return ((int) _value).ToString();
        }

        public void SetValue(string str)
        {
            // int.Parse throws on non-numeric text. The cast does not check that the number is a
            // defined BaudRates member, so any integer is stored.
            var rate = int.Parse(str);
            Value = (BaudRates)rate;
        }

        private BaudRates _value;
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
