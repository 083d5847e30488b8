/*
 * Holds a bounded floating-point setting with a unit, a step and a decimal count. It is bound to
 * the UI, stored in XML and turned into a range-checked command argument. Setting Accuracy stores
 * the decimal count and rebuilds _format, which every parse and print here uses, so Accuracy must
 * be set before values are parsed or printed; ReadXml keeps that order. The limits are not
 * enforced on assignment. They are checked only by Verify, which GetArgument calls before building
 * its text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Schema;
using System.Xml.Serialization;
using PM5000ET.Core.Annotations;


namespace PM5000ET.Core.Types
{
    public class DoubleValue : ICustomType, IXmlSerializable, INotifyPropertyChanged
    {
        private ushort _accuracy;
        /// <summary>
        /// Null until Accuracy is first set; while it is null, parsing and printing use the current
        /// culture.
        /// </summary>
        private IFormatProvider _format;

        private double _value;
        private double _minValue;
        private double _maxValue;
        private bool _isModified;
        private string _unit;
        private double _step;

        public double MinValue
        {
            get
            {
                return _minValue;
            }
            set
            {
                _minValue = value;
                OnPropertyChanged();
            }
        }

        public double MaxValue
        {
            get
            {
                return _maxValue;
            }
            set
            {
                 _maxValue = value;
                OnPropertyChanged();
            }
        }

        public double Step
        {
            get
            {
                return _step;
            }
            set
            {
                _step = value;
                OnPropertyChanged();
            }
        }

        public object Value
        {
            get
            {
                return _value;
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
                    // Unboxing needs a boxed double; a boxed int throws InvalidCastException.
                    var v = (double)value;
                    if (_value == v)
                        return;
                    _value = v;
                }

                OnPropertyChanged();
            }
        }

        public object RowTag { get; set; }

        public ushort Accuracy 
        { 
            get
            {
                return _accuracy;
            }
            set
            {
                _accuracy = value;
                // A new NumberFormatInfo uses invariant defaults, so '.' is the decimal separator
                // whatever the machine culture. NumberDecimalDigits accepts only 0 to 99, so a
                // larger Accuracy throws ArgumentOutOfRangeException.
                _format = new NumberFormatInfo(){NumberDecimalDigits = value};
            }
        }

        public IFormatProvider NFInfo
        {
            get
            {
                return _format;
            }
        }

        public bool Verify()
        {
            // Both bounds are inclusive: with MinValue 0 and MaxValue 10, the values 0 and 10 pass
            // and 10.01 fails.
            if (_value < MinValue)
                return false;

            if (_value > MaxValue)
                return false;

            return true;
        }

        public void SetValue(string str)
        {
            // Parsed with _format, so "2.5" reads as 2.5 once Accuracy is set. Unlike the XML
            // path, this result is not range-checked until Verify.
            Value = double.Parse(str, _format);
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

        public string Unit 
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value;
                OnPropertyChanged();
            }
        }
        public string GetArgument()
        {
            if (!Verify())
            {
                throw new ArgumentException("Parameter is not valid.");
            }
            // General format with the '.' separator, not rounded to Accuracy: 2.125 with Accuracy
            // 1 is sent as "2.125".
            return _value.ToString(_format);
        }

        public XmlSchema GetSchema()
        {
            throw new System.NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            // Accuracy is read first so that _format exists before the numeric elements are
            // parsed. ReadElementString takes the next element whatever its name, so the elements
            // must come in exactly the order WriteXml writes them.
            Accuracy = ushort.Parse(reader.ReadElementString());
            MinValue = double.Parse(reader.ReadElementString(), _format);
            MaxValue = double.Parse(reader.ReadElementString(), _format);
            Step = double.Parse(reader.ReadElementString(), _format);
            // Value is assigned after the limits but is not checked against them here.
            Value = double.Parse(reader.ReadElementString(), _format);
            Unit = reader.ReadElementString();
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

        public string Format
        {
            get
            {
                // A standard numeric format string for callers: Accuracy 2 gives "N2".
                return string.Format("N{0}",Accuracy);
            }
        }
        public override string ToString()
        {
            // Rounds to Accuracy decimals before printing, so 3.14159 with Accuracy 2 and Unit "V"
            // gives "3.14 V". Math.Round accepts at most 15 digits, so an Accuracy above 15 makes
            // this throw.
            string str = Math.Round(_value, Accuracy).ToString(_format);
            return string.Format("{0} {1}", str, Unit);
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
