/*
 * One reading in a view-model list, with its name, value, index, alarm flag and channel type, each
 * raising PropertyChanged when set. Selecting or deselecting it calls back into the owner through
 * AddProfile or RemoveProfile, and Dispose detaches those callbacks.
 */
using System;
using LightMVVM.Helpers;
using PM5000ET.Core.Daily.EventFactory;
using System.Linq.Expressions;

namespace PM5000RC.ViewModels
{
    /// <summary>
    /// Selected reports to the owner through the two callbacks below, which the owner assigns.
    /// </summary>
    public class DetVal: NotificationObject, IDisposable
    {
        public Action<DetVal> AddProfile { get; set; }

        public Action<DetVal> RemoveProfile { get; set; }

        public override string ToString()
        {
            // Formats as "name: value", for example "T1: 2.5".
            return string.Format("{0}: {1}", Name, Value);
        }

        private string _name;
        private double _value;
        private int _index;
        private bool _alarm;
        private bool _selected;
        private TypeChanel _type;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(()=>Name);
            }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        public bool Alarm
        {
            get { return _alarm; }
            set
            {
                _alarm = value;
                RaisePropertyChanged(() => Alarm);
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Returning on an unchanged value means each real toggle calls AddProfile or
                // RemoveProfile once, so repeated sets add nothing twice.
                if (_selected == value) return;
                _selected = value;
                if (_selected)
                {
                        // The owner callback runs before PropertyChanged is raised for Selected.
                        if (AddProfile != null)
                            AddProfile(this);
                }
                else
                {
                        if (RemoveProfile != null)
                            RemoveProfile(this);
                }

                RaisePropertyChanged(() => Selected);
            }
        }

        public TypeChanel Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged(()=>Type);
            }
        }

        public void Dispose()
        {
            // Once the callbacks are cleared, later Selected changes still raise PropertyChanged
            // but reach no owner.
            AddProfile = null;
            RemoveProfile = null;
        }
    }
}
