/*
 * Holds an 8-bit mask as a byte that is bound to the UI, kept in XML as decimal text and sent as a
 * decimal command argument. SetValue and ReadXml both parse with byte.Parse and assign through
 * Value, which raises PropertyChanged only when the byte changes. Verify returns true for every
 * value, so GetArgument always returns the number.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class EnabledMaskValue:ICustomType,IXmlSerializable, INotifyPropertyChanged
    {
       private byte _value;
        private bool _isModified;
        public object RowTag { get; set; }

        public bool Verify()
        {
            return true;
        }

        public string GetArgument()
        {
            if (!Verify())
            {
                throw new ArgumentException("Parameter is not valid.");
            }
            // Decimal text of the whole byte: bits 0, 1 and 7 set, value 131, give "131".
            return _value.ToString();
        }

        public void SetValue(string str)
        {
            // byte.Parse throws OverflowException outside 0..255, for example "300" or "-1", and
            // FormatException for non-numeric text.
            Value = byte.Parse(str);
        }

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

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            // Parses the single decimal element that WriteXml writes, with the same 0..255 range
            // as SetValue.
            Value = byte.Parse(reader.ReadElementString());
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("Value", Value.ToString());
        }

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Unboxing needs a boxed byte; a boxed int such as 1 throws InvalidCastException.
                if (_value == (byte)value)
                    return;

                _value = (byte)value;
                OnPropertyChanged();
            }
        }
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
