using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Valrolor.Common;

namespace Valrolor.Windows
{
	/// <summary>
	/// Base of the view models: PropertyChanged by name, by calling member or by property
	/// expression, plus helpers that show, find and close the application's windows.
	/// </summary>
	public abstract class ViewModelBase : NotifyPropertyChangedItem
	{
		/// <summary>
		/// propertyName defaults to the calling member.
		/// </summary>
		protected new void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
		}

		/// <summary>
		/// A ValrolorWindow owner shows the dialog modeless and dims itself while it is open. Any
		/// other owner shows it modal.
		/// </summary>
		public static void ShowDialogWindow(Window dialogWindow, Window owner)
		{
			dialogWindow.Owner = owner;
			if (owner is ValrolorWindow valrolorWindow)
			{
				valrolorWindow.ShowDialogWindow(dialogWindow);
			}
			else
			{
				dialogWindow.ShowDialog();
			}
		}

		/// <summary>
		/// Shows the window that createWindow builds, owned by owner, and returns it. With
		/// closeOpenWindows the open windows of type T are closed first, so one stays open.
		/// </summary>
		public static T ShowWindow<T>(Func<T> createWindow, Window owner, bool closeOpenWindows) where T : Window
		{
			if (closeOpenWindows)
			{
				CloseWindow<T>();
			}

			T window = createWindow();
			window.Owner = owner;
			window.Show();
			return window;
		}

		/// <summary>
		/// The nearest ancestor of type T, through the visual tree and, where that ends (popups,
		/// content elements), the logical tree; null if there is none.
		/// </summary>
		public static T FindParent<T>(DependencyObject child) where T : DependencyObject
		{
			DependencyObject parent = child;
			while (parent != null)
			{
				parent = (parent is Visual ? VisualTreeHelper.GetParent(parent) : null) ?? LogicalTreeHelper.GetParent(parent);
				if (parent is T found)
				{
					return found;
				}
			}

			return null;
		}

		/// <summary>
		/// Closes every window of the application except the main window.
		/// </summary>
		public static void CloseAllWindows()
		{
			foreach (Window window in Application.Current.Windows.OfType<Window>().Where(x => x != Application.Current.MainWindow).ToList())
			{
				window.Close();
			}
		}

		public static void CloseWindow<T>() where T : Window
		{
			foreach (T window in Application.Current.Windows.OfType<T>().ToList())
			{
				window.Close();
			}
		}
	}
}
