/*
 * Holds a bounded decimal setting that is exchanged as a whole number of hundredths: GetArgument
 * multiplies by 100 and SetValue divides by 100. The XML keeps the plain double together with
 * Accuracy, the limits, the step and the unit. Accuracy rebuilds the NumberFormatInfo used for all
 * XML parsing and printing, so ReadXml reads it first. Verify checks MinValue..MaxValue
 * inclusively and gates GetArgument; nothing checks the limits on assignment.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;

namespace PM5000ET.Core.Types
{
    public class FixedPointValue: ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
    

        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Null resets the value to MinValue and always raises PropertyChanged, even when
                // nothing changed.
                if (value == null)
                {
                    _value = MinValue;
                }
                else
                {
                    // Unboxing needs a boxed double; a boxed int such as 29 throws
                    // InvalidCastException.
                    double newValue = (double)value;
                    if (_value == newValue)
                        return;
                    _value = newValue;
                }
                OnPropertyChanged();
            }
        }

        public object RowTag { get; set; }

        public ushort Accuracy
        {
            get
            {
                return this._accuracy;
            }
            set
            {
                _accuracy = value;
                // The invariant-style defaults make '.' the separator in XML. An Accuracy above 99
                // is rejected by NumberDecimalDigits with ArgumentOutOfRangeException.
                this._format = new NumberFormatInfo() { NumberDecimalDigits = value};
            }
        }

        public double MaxValue
        {
            get
            {
                return this._maxValue ;
            }
            set
            {
                this._maxValue = value;
                OnPropertyChanged();
            }
        }
        public double Step
        {
            get
            {
                return this._step;
            }
            set
            {
                this._step = value;
                OnPropertyChanged();
            }
        }

        public double MinValue
        {
            get
            {
                return this._minValue ;
            }
            set
            {
                this._minValue = value;
                OnPropertyChanged();
            }
        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            Accuracy = ushort.Parse(reader.ReadElementString());
            // ReadElementString reads positionally, so the elements must follow WriteXml's order:
            // Accuracy, MinValue, MaxValue, Step, Value, Unit.
            MinValue = double.Parse(reader.ReadElementString(), _format);
            MaxValue = double.Parse(reader.ReadElementString(), _format);
            Step = double.Parse(reader.ReadElementString(), _format);
            // Value is assigned here without a range check; an out-of-range file value loads and
            // only fails later in GetArgument.
            Value = double.Parse(reader.ReadElementString(), _format);
            Unit = reader.ReadElementString();
            // These repeat the notices the limit setters above already raised, now that Value and
            // Unit are also loaded, so a listener reacting to the limits sees the loaded value
            // too.
            OnPropertyChanged("MaxValue");
            OnPropertyChanged("MinValue");
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("Accuracy", Accuracy.ToString());
            writer.WriteElementString("MinValue", MinValue.ToString(_format));
            writer.WriteElementString("MaxValue", MaxValue.ToString(_format));
            writer.WriteElementString("Step", Step.ToString(_format));
            writer.WriteElementString("Value", _value.ToString(_format));
            writer.WriteElementString("Unit", Unit);
        }

        public bool Verify()
        {
            // Inclusive bounds: with MinValue -1 and MaxValue 1, both -1 and 1 pass and 1.01
            // fails.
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
            // Multiplies by 100 and rounds to the nearest whole number, so 0.29 becomes "29" and
            // -1.239 becomes "-124". Verify runs first, so an out-of-range value throws
            // ArgumentException instead.
            return ((int)Math.Round(_value * 100.0)).ToString();
        }

        public void SetValue(string str)
        {
            // Reverses GetArgument: "29" becomes 0.29 and "-124" becomes -1.24. The parsed number
            // is not rounded or range-checked, so "12.5" gives 0.125.
            Value = double.Parse(str) / 100.0;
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
            // Prints the raw double without the unit and without Accuracy applied, so 0.29 prints
            // as "0.29".
            return Value.ToString();
        }

        

        private double _value;
        private double _maxValue;

        private double _minValue;
        private bool _isModified;
        private string _unit;
        private double _step;

        private ushort _accuracy;
        /// <summary>
        /// Null until Accuracy is first assigned.
        /// </summary>
        NumberFormatInfo _format;


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
