/*
 * Holds a bounded integer setting with a unit and an optional parity rule. It is bound to the UI,
 * stored in XML and sent as decimal text. Writes go through Value, which raises PropertyChanged
 * only on a change, except that null resets it to MinValue and always raises. Verify combines the
 * Paritet rule with an inclusive MinValue..MaxValue check and gates GetArgument, which throws
 * ArgumentException on failure. ReadXml expects the elements in the order WriteXml writes them:
 * Paritet, MinValue, MaxValue, Value, Unit.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class IntValue: ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
      

        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Null resets the value to MinValue and raises PropertyChanged even if the value
                // was already MinValue.
                if (value == null)
                {
                    _value = MinValue;
                }
                else
                {
                    // Unboxing needs a boxed int; a boxed long or short throws
                    // InvalidCastException.
                    int newValue = (int)value;
                    if (_value == newValue)
                        return;
                    _value = newValue;
                }

                OnPropertyChanged();
            }
        }

        public object RowTag { get; set; }

        public int MaxValue
        {
            get
            {
                return this._maxValue;
            }
            set
            {
                this._maxValue = value;
                OnPropertyChanged();
            }
        }

        public int MinValue
        {
            get
            {
                return this._minValue;
            }
            set
            {
                this._minValue = value;
                OnPropertyChanged();
            }
        }

        public Paritet Paritet
        {
            get
            {
                return _paritet;
            }
            set
            {
                // Raises no PropertyChanged; the new rule takes effect at the next Verify.
                _paritet = value;
            }
        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            // Case-insensitive and written straight into the field. If the text is neither a
            // Paritet name nor a number, TryParse sets _paritet to the enum's default value and
            // reading continues without an error.
            Enum.TryParse<Paritet>(reader.ReadElementString(),true, out _paritet);
            MinValue = int.Parse(reader.ReadElementString());
            MaxValue = int.Parse(reader.ReadElementString());
            // Loaded after the limits but not checked against them until Verify.
            Value = int.Parse(reader.ReadElementString());
            Unit = reader.ReadElementString();
            // These repeat the limit notices after Value and Unit are also loaded.
            OnPropertyChanged("MaxValue");
            OnPropertyChanged("MinValue");
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("Paritet", this.Paritet.ToString());
            writer.WriteElementString("MinValue", MinValue.ToString());
            writer.WriteElementString("MaxValue", MaxValue.ToString());
            writer.WriteElementString("Value", Value.ToString());
            writer.WriteElementString("Unit", Unit);
        }

        public bool Verify()
        {
            int result =  0;
            // The remainder takes the sign of _value: -3 gives -1 and 4 gives 0. Even rejects any
            // non-zero remainder and Odd rejects zero, so negative numbers are judged correctly
            // both ways.
            Math.DivRem(_value, 2, out result);

            // A Paritet value other than Even or Odd skips the parity test and leaves only the
            // range check.
            switch (Paritet)
            {
                case Paritet.Even:
                    if (result != 0)
                        return false;
                    break;
                case Paritet.Odd:
                    if (result == 0)
                        return false;
                    break;
            }

            // Example with Paritet Odd, MinValue 1 and MaxValue 9: 7 passes, 8 fails parity and 11
            // fails the range.
            if (_value < MinValue || _value > MaxValue)
                return false;
            return true;
        }

        public string GetArgument()
        {
            if (!Verify())
            {
                throw new ArgumentException("Parameter is not valid.");
            }

            return _value.ToString();
        }

        public void SetValue(string str)
        {
            // int.Parse throws FormatException for text such as "1.5" and OverflowException beyond
            // the int range. The result is checked only later, by Verify.
            Value = int.Parse(str);
        }

        public bool IsModified 
        {
            get
            {
                return this._isModified;
            }
            set
            {
                this._isModified = value;
                // Raises PropertyChanged even when the flag does not change.
                OnPropertyChanged();
            }
        }

        public string Unit 
        {
            get
            {
                return this._unit;
            }
            set
            {
                this._unit = value;
                OnPropertyChanged();
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        private Paritet _paritet;
        private int _value;

        private int _maxValue;
        private int _minValue;

        private bool _isModified;

        private string _unit;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

   
}
