using System;
using System.Windows.Input;

namespace Valrolor.Windows
{
	/// <summary>
	/// Command built from delegates. CanExecuteChanged is CommandManager.RequerySuggested, so
	/// CommandManager.InvalidateRequerySuggested makes every bound control query CanExecute again.
	/// Without canExecute the command can always execute. Execute runs only where CanExecute holds.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		private readonly Func<bool> _canExecute;
		private readonly Action _execute;

		public DelegateCommand(Action execute)
			: this(null, execute)
		{
		}

		public DelegateCommand(Func<bool> canExecute, Action execute)
		{
			_canExecute = canExecute;
			_execute = execute;
		}

		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

		public void Execute(object parameter) => Execute();

		public void Execute() { if (CanExecute(null)) _execute(); }
	}

	/// <summary>
	/// Command whose delegates take the command parameter as T. A parameter that is not a T (null
	/// before a binding has resolved, for example) is passed as default(T).
	/// </summary>
	public class DelegateCommand<T> : ICommand
	{
		private readonly Predicate<T> _canExecute;
		private readonly Action<T> _execute;

		public DelegateCommand(Action<T> execute)
			: this(null, execute)
		{
		}

		public DelegateCommand(Predicate<T> canExecute, Action<T> execute)
		{
			_canExecute = canExecute;
			_execute = execute;
		}

		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter is T value ? value : default) ?? true;

		public void Execute(object parameter) { if (CanExecute(parameter)) _execute(parameter is T value ? value : default); }
	}
}
