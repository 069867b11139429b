/*
 * Saves and restores a window's position, size and state through ApplicationSettings. The
 * constructor hides the window with zero opacity until its first ContentRendered. It then applies
 * the saved values, clamps the window to the virtual screen and restores the opacity. Save records
 * the current bounds and state for the next construction.
 */
using Valrolor;
using Valrolor.Common;
using System;
using System.Windows;
using System.Windows.Media;

namespace Valrolor.Windows
{
	public class WindowStateContainer : IIdentifiable
	{
		public double? Left { get { return ApplicationSettings.Get<WindowStateContainer, double?>(this); } set { ApplicationSettings.Set<WindowStateContainer, double?>(this, value); } }
		public double? Top { get { return ApplicationSettings.Get<WindowStateContainer, double?>(this); } set { ApplicationSettings.Set<WindowStateContainer, double?>(this, value); } }
		public double? Width { get { return ApplicationSettings.Get<WindowStateContainer, double?>(this); } set { ApplicationSettings.Set<WindowStateContainer, double?>(this, value); } }
		public double? Height { get { return ApplicationSettings.Get<WindowStateContainer, double?>(this); } set { ApplicationSettings.Set<WindowStateContainer, double?>(this, value); } }
		public WindowState? State { get { return ApplicationSettings.Get<WindowStateContainer, WindowState?>(this); } set { ApplicationSettings.Set<WindowStateContainer, WindowState?>(this, value); } }

		private Window Window { get; }

		public WindowStateContainer(Window window)
		{
			Window = window;
			var opacity = Window.Opacity;
			// Kept invisible so the default placement isn't seen before the saved bounds are
			// applied.
			Window.Opacity = 0;
			Window.ContentRendered += (s, a) =>
			{
				Window.Opacity = opacity;
				// A null value means nothing was saved, so the window keeps its own value.
				Window.Left = Left ?? Window.Left;
				Window.Top = Top ?? Window.Top;
				Window.Width = Width ?? Window.Width;
				Window.Height = Height ?? Window.Height;
				Window.WindowState = State ?? Window.WindowState;
				SizeToFit();
				MoveIntoView();
			};
		}

		public void SizeToFit()
		{
			transformToPixels(Window, 1, 1, out int width, out int height);
			Window.Height = Math.Min(Window.Height, SystemParameters.VirtualScreenHeight);
			Window.Width = Math.Min(Window.Width, SystemParameters.VirtualScreenWidth);
		}

		public void MoveIntoView()
		{
			transformToPixels(Window, 1, 1, out int width, out int height);
			// Clamps Left into [VirtualScreenLeft, VirtualScreenLeft + VirtualScreenWidth -
			// ActualWidth]. Example: with a screen from 0 to 1920, ActualWidth 800 and Left 1500,
			// this gives min(1500, 1120) = 1120.
			Window.Left = Math.Min(Math.Max(Window.Left, SystemParameters.VirtualScreenLeft), SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - Window.ActualWidth);
			Window.Top = Math.Min(Math.Max(Window.Top, SystemParameters.VirtualScreenTop), SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - Window.ActualHeight);
		}

		public void Save()
		{
			// Minimized windows save nothing, and maximized ones save only the state, so the last
			// normal bounds remain for restoring.
			if (Window.WindowState != WindowState.Minimized)
			{
				if (Window.WindowState == WindowState.Normal)
				{
					Top = Window.Top;
					Left = Window.Left;
					Height = Window.ActualHeight;
					Width = Window.ActualWidth;
				}
				State = Window.WindowState;
			}
		}

		private void transformToPixels(Visual visual, double unitX, double unitY, out int pixelX, out int pixelY)
		{
			var matrix = Matrix.Identity;
			var source = PresentationSource.FromVisual(visual);
			if ((source != null) && (source.CompositionTarget != null))
			{
				// TransformToDevice scales device-independent units to pixels; at 144 DPI M11 is
				// 1.5, so one unit gives (int)1.5 = 1.
				matrix = source.CompositionTarget.TransformToDevice;
			}
			else
			{
				using var src = new System.Windows.Interop.HwndSource(new System.Windows.Interop.HwndSourceParameters());
				if (src.CompositionTarget != null)
				{
					matrix = src.CompositionTarget!.TransformToDevice;
				}
			}
			pixelX = (int)(matrix.M11 * unitX);
			pixelY = (int)(matrix.M22 * unitY);
		}

		/// <summary>
		/// Windows of the same type report the same id.
		/// </summary>
		string IIdentifiable.UniqueId { get { return Window.GetType().FullName; } }
	}
}
