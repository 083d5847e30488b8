using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;

namespace PM5000RC.ViewModels
{
    public class LogViewModel:BaseViewModel
    {
        private List<string> _log;

        /// <summary>
        /// The parent argument is assigned to itself and then passed to the base class.
        /// </summary>
        public LogViewModel(List<string> log, BaseViewModel parent) : base(parent = parent)
        {
            Log = log;
        }

        public ICommand Clear
        {
            get { return new DelegateCommand(OnClear, OnCanClear); }
        }

        private bool OnCanClear()
        {
           // Clearing is allowed only when a log list exists and has entries.
           return Log != null && Log.Any();
        }

        private void OnClear()
        {
            // The list is emptied in place, and since it is not an observable collection, bound
            // views receive no change notice.
            Log.Clear();
        }

        public override string DisplayName => "Log";

        public List<string> Log
        {
            get { return _log; }
            set
            {
                _log = value;
                RaisePropertyChanged(() => Log);
            }
        }

    }
}
