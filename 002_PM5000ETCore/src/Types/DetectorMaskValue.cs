/*
 * Holds a 16-bit mask as a ushort that is bound to the UI, stored in XML as decimal text and
 * passed as a decimal command argument. SetValue and ReadXml parse text with ushort.Parse and
 * assign through Value, which raises PropertyChanged only on a change. Verify accepts every value,
 * so the check in GetArgument never throws here.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class DetectorMaskValue : ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
        private ushort _value;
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
            // Decimal, not hex: a mask with bits 0 and 3 set, value 9, is sent as "9".
            return _value.ToString();
        }

        public void SetValue(string str)
        {
            // ushort.Parse throws OverflowException outside 0..65535, for example "70000", and
            // FormatException for text such as "0x0F".
            Value = ushort.Parse(str);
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
            // Reads the single decimal element that WriteXml writes, with the same range limits as
            // SetValue.
            Value = ushort.Parse(reader.ReadElementString());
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
                // Unboxing needs a boxed ushort; a boxed int such as 5 throws InvalidCastException
                // even though the number fits.
                if (_value == (ushort)value)
                    return;

                _value = (ushort)value;
                OnPropertyChanged();
            }
        }
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
