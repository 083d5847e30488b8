using System;
using System.Windows.Input;

namespace LightMVVM.Helpers
{
	/// <summary>
	/// A command over an action; with no can-execute test it can always run. WPF re-queries
	/// CanExecute through CommandManager, which BaseViewModel prompts on every property change.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public DelegateCommand(Action execute, Func<bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute();
		}

		public void Execute(object parameter)
		{
			_execute();
		}
	}
}
