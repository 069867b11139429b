using System;
using System.Windows.Input;

namespace telrotia.Windows.DragDrop
{
	/// <summary>
	/// Arguments of a drop: the dragged item and the item it is dropped on.
	/// </summary>
	public class DropCommandEventArgs : EventArgs
	{
		public DropCommandEventArgs(object dropSourceParameter, object dropTargetParameter)
		{
			DropSourceParameter = dropSourceParameter;
			DropTargetParameter = dropTargetParameter;
		}

		public object DropSourceParameter { get; }

		public object DropTargetParameter { get; }
	}

	/// <summary>
	/// Drop command whose parameter is a DropCommandEventArgs; any other parameter can't be dropped.
	/// The delegates get the command as sender. CanExecuteChanged is CommandManager.RequerySuggested.
	/// </summary>
	public class DropCommand : ICommand
	{
		private readonly Action<object, DropCommandEventArgs> _execute;
		private readonly Func<object, DropCommandEventArgs, bool> _canExecute;

		public DropCommand(Action<object, DropCommandEventArgs> execute, Func<object, DropCommandEventArgs, bool> canExecute)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter) => parameter is DropCommandEventArgs args && _canExecute(this, args);

		public void Execute(object parameter)
		{
			if (parameter is DropCommandEventArgs args)
			{
				_execute(this, args);
			}
		}
	}
}
