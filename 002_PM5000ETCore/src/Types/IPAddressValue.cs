/*
 * Wraps one IPAddress as an ICustomType: SetValue and ReadXml parse text with IPAddress.Parse and
 * store it through the Value setter, the one place that raises PropertyChanged for the value and
 * flags an attached DataRow. GetArgument, WriteXml and ToString turn it back into text. IsModified
 * is a separate flag that Value changes never set.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class IPAddressValue : ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
        private IPAddress _value;
        private bool _isModified;

        public object Value
        {
            get { return _value; }
            set
            {
                // Static Equals falls through to IPAddress.Equals, so assigning the same address
                // again, even as a new instance, raises no event and leaves the row alone.
                if (Equals(_value, value)) return;
                _value = (IPAddress)value;
                var row = RowTag as DataRow;
                // Only an Unchanged row is flagged; Added or already Modified rows keep their
                // state, and a RowTag that is not a DataRow is ignored.
                if (row != null && row.RowState == DataRowState.Unchanged) row.SetModified();
                OnPropertyChanged();
            }
        }

        public object RowTag { get; set; }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            // Consumes the wrapper element, the text of its one child element, then the wrapper's
            // end tag; text that is not an address makes Parse throw FormatException.
            reader.ReadStartElement();
            Value = IPAddress.Parse(reader.ReadElementString());
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Value", Value.ToString());
        }
        
        public virtual bool Verify()
        {
            return Value != null;
        }

        public string GetArgument()
        {
            return Value.ToString();
        }
        public void SetValue(string str)
        {
            Value = IPAddress.Parse(str);
        }

        public bool IsModified
        {
            get { return _isModified; }
            set { _isModified = value; OnPropertyChanged(); }
        }

        public override string ToString()
        {
            // Convert.ToString gives an empty string for a null Value, whereas GetArgument and
            // WriteXml call ToString on it directly.
            return Convert.ToString(Value);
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
