/*
 * Holds a date-and-time setting that is bound to the UI and stored in XML, using the single fixed
 * layout BDateFormat for both XML and incoming strings. ReadXml and SetValue both parse with the
 * invariant culture and assign through the Value setter, which raises PropertyChanged only when
 * the stored value changes. The command argument is built from the current clock, not from the
 * stored value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class DateTimeValue : ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// Day, month, four-digit year, then 24-hour hours, minutes and seconds, all dot-separated
        /// with leading zeros. There are no fractional seconds, so a write followed by a read drops
        /// sub-second precision.
        /// </summary>
        public const string BDateFormat = "dd.MM.yyyy.HH.mm.ss";
        private DateTime _value;
        private bool _isModified;
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == (DateTime)value)
                    return;

                _value = (DateTime)value;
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
            // ParseExact throws FormatException unless the text matches BDateFormat exactly, field
            // widths included.
            Value = DateTime.ParseExact(reader.ReadElementString(), BDateFormat, CultureInfo.InvariantCulture);
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("Value", _value.ToString(BDateFormat, CultureInfo.InvariantCulture));
        }

        public bool Verify()
        {
            return true;
        }

        public string GetArgument()
        {
           // Does not read _value: each call formats DateTime.Now, so two calls a second apart
           // return different strings.
           return DateTime.Now.ToString(BDateFormat, CultureInfo.InvariantCulture);
        }

        public void SetValue(string str)
        {
            Value = DateTime.ParseExact(str, BDateFormat, CultureInfo.InvariantCulture);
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
                // Raises PropertyChanged on every assignment, including one that repeats the
                // current flag.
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
    }
}
