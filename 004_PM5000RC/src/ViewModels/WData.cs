/*
 * Bindable record for one named, indexed entry holding two numeric values, CValue and MValue, and
 * an alarm flag. Each setter stores the new value and raises PropertyChanged for that property, so
 * bound views update.
 */
using LightMVVM.Helpers;

namespace PM5000RC.ViewModels
{
    public class WData : NotificationObject
    {
        private double _cValue;
        private double _mValue;
        private string _name;
        private int _index;
        private bool _alarm;

        public double CValue { get { return _cValue; } set { _cValue = value; this.RaisePropertyChanged(() => CValue); } }

        public double MValue { get { return _mValue; } set { _mValue = value; this.RaisePropertyChanged(() => MValue); } }

        public string Name { get { return _name; } set { _name = value; this.RaisePropertyChanged(() => Name); } }

        public int Index { get { return _index; } set { _index = value; this.RaisePropertyChanged(() => Index); } }

        public bool Alarm { get { return _alarm; } set { _alarm = value; this.RaisePropertyChanged(() => Alarm); } }
       
    }
}
