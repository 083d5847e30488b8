/*
 * Exposes a log list supplied by the caller and offers a command to empty it. The list is held by
 * reference, so clearing it here also empties the caller's list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using LightMVVM.Helpers;
using LightMVVM.ViewModels;

namespace PM5000RC.ViewModels
{
    public class LogViewModel:BaseViewModel
    {
        private List<string> _log;

        public LogViewModel(List<string> log, BaseViewModel parent) : base(parent)
        {
            Log = log;
        }

        public ICommand Clear
        {
            // A new command is built on each read; it is enabled only while the log exists and
            // holds at least one line.
            get { return new DelegateCommand(OnClear, OnCanClear); }
        }

        private bool OnCanClear()
        {
           return Log != null && Log.Any();
        }

        private void OnClear()
        {
            // The list is emptied in place; it is not an observable collection, so its view is
            // refreshed.
            Log.Clear();
            CollectionViewSource.GetDefaultView(Log).Refresh();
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
