using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Valrolor.Common;

namespace Valrolor.Windows
{
   /// <summary>
   /// Stores settings related to a window - whether maximised or not, the size and window position
   /// </summary>
   public class WindowStateContainer : IIdentifiable
   {
      /// <summary>
      /// Initialises a new instance of a <see cref="WindowStateContainer"/>
      /// </summary>
      /// <param name="window">Window to watch</param>
      public WindowStateContainer(Window window)
      {
         // The window stays fully transparent until its content has rendered, so it is not seen at
         // its default place before the saved bounds are applied. The handler then puts the
         // original opacity back.
         this.Window = window;
         var opacity = Window.Opacity;
         Window.Opacity = 0;
         Window.ContentRendered += (s, a) =>
         {
            Window.Opacity = opacity;
            // A null setting means nothing was saved, so the window keeps its current value.
            Window.Left = Left ?? Window.Left;
            Window.Top = Top ?? Window.Top;
            Window.Width = Width ?? Window.Width;
            Window.Height = Height ?? Window.Height;
            // The state is set after the bounds, so a saved Maximized state is applied to a window
            // that already has its saved bounds.
            Window.WindowState = State ?? Window.WindowState;
            // Size is capped first because MoveIntoView clamps the position using the window's
            // width and height.
            SizeToFit();
            MoveIntoView();
         };
      }

      #region Public properties
      /// <summary>
      /// Gets or sets the left position of the <see cref="Window"/>
      /// </summary>
      public double? Left
      {
         get
         {
            return ApplicationSettings.Get<WindowStateContainer, double?>(
                this, x => x.Left, null);

         }
         set
         {
            ApplicationSettings.Set<WindowStateContainer, double?>(
                this, x => x.Left, value, null);
         }
      }

      /// <summary>
      /// Gets or sets the top position of the <see cref="Window"/>
      /// </summary>
      public double? Top
      {
         get
         {
            return ApplicationSettings.Get<WindowStateContainer, double?>(
                this, x => x.Top, null);

         }
         set
         {
            ApplicationSettings.Set<WindowStateContainer, double?>(
                this, x => x.Top, value, null);
         }
      }

      /// <summary>
      /// Gets or sets the width of the <see cref="Window"/>
      /// </summary>
      public double? Width
      {
         get
         {
            return ApplicationSettings.Get<WindowStateContainer, double?>(
                this, x => x.Width, null);

         }
         set
         {
            ApplicationSettings.Set<WindowStateContainer, double?>(
                this, x => x.Width, value, null);
         }
      }

      /// <summary>
      /// Gets or sets the height of the <see cref="Window"/>
      /// </summary>
      public double? Height
      {
         get
         {
            return ApplicationSettings.Get<WindowStateContainer, double?>(
                this, x => x.Height, null);

         }
         set
         {
            ApplicationSettings.Set<WindowStateContainer, double?>(
                this, x => x.Height, value, null);
         }
      }

      /// <summary>
      /// Gets or sets the <see cref="WindowState"/> of the <see cref="Window"/>
      /// </summary>
      public WindowState? State
      {
         get
         {
            return ApplicationSettings.Get<WindowStateContainer, WindowState?>(
                this, x => x.State, null);
         }
         set
         {
            ApplicationSettings.Set<WindowStateContainer, WindowState?>(
                this, x => x.State, value, null);
         }
      }
      #endregion

      #region Private properties
      /// <summary>
      /// The <see cref="Window"/> to watch
      /// </summary>
      private Window Window
      {
         get;
      }
      #endregion

      #region Public methods
      /// <summary>
      /// Shrinks the window down to fit the screen it's currently on
      /// </summary>
      public void SizeToFit()
      {
         // The limits come from the virtual screen, which covers all monitors, in
         // device-independent units like the window's own size.
         int pixelX, pixelY;

         // retrieve the transformation factors for the current Window
         transformToPixels(Window, 1, 1, out pixelX, out pixelY);

         // retrieve the width of the supported virtual screen
         Window.Height = Math.Min(Window.Height, SystemParameters.VirtualScreenHeight);
         Window.Width = Math.Min(Window.Width, SystemParameters.VirtualScreenWidth);
      }

      /// <summary>
      /// Moves the window up onto the screen it's on
      /// </summary>
      public void MoveIntoView()
      {
         int pixelX, pixelY;

         // retrieve the transformation factors for the current Window
         transformToPixels(Window, 1, 1, out pixelX, out pixelY);

         // Max is taken before Min, so when the window is wider than the virtual screen the
         // right-hand limit wins and Left ends up left of the screen. For example, with virtual
         // left 0, width 1920, window width 800 and Left 1500, the result is Min(1500, 1120) =
         // 1120.
         Window.Left = Math.Min(Math.Max(Window.Left, SystemParameters.VirtualScreenLeft),
             SystemParameters.VirtualScreenLeft +
             SystemParameters.VirtualScreenWidth - Window.Width);
         Window.Top = Math.Min(Math.Max(Window.Top, SystemParameters.VirtualScreenTop),
             SystemParameters.VirtualScreenTop +
             SystemParameters.VirtualScreenHeight - Window.Height);
      }

      /// <summary>
      /// Saves all settings from the <see cref="Window"/>
      /// </summary>
      public void Save()
      {
         // A minimised window saves nothing, so the next start never opens minimised and keeps the
         // last saved values.
         if (Window.WindowState != WindowState.Minimized)
         {
            // Bounds are saved only in Normal state, so a maximised window keeps the bounds from
            // the last Normal save.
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
      #endregion

      #region Private methods
      /// <summary>
      /// Transforms the <paramref name="unitX"/> and <paramref name="unitY"/> to pixels
      /// based on the current visual
      /// </summary>
      private void transformToPixels(Visual visual, double unitX, double unitY, out int pixelX, out int pixelY)
      {
         Matrix matrix = Matrix.Identity;
         var source = PresentationSource.FromVisual(visual);

         // Before the window has a presentation source, a temporary HwndSource is created only to
         // read the device transform, and it is disposed at once. If neither source gives a
         // transform, the identity matrix gives a factor of 1.
         if (source != null && source.CompositionTarget != null)
            matrix = source.CompositionTarget.TransformToDevice;
         else
         {
            using (var src = new HwndSource(new HwndSourceParameters()))
               if (src.CompositionTarget != null)
                  matrix = src.CompositionTarget.TransformToDevice;
         }
         
         // The cast truncates, so a factor of 1.5 becomes 1 and 2.0 stays 2.
         pixelX = (int)(matrix.M11 * unitX);
         pixelY = (int)(matrix.M22 * unitY);
      }
      #endregion

      #region IIdentifiable implementation
      string IIdentifiable.UniqueId
      {
         get
         {
            // The id is the window's type name, so every instance of one window class yields the
            // same id.
            return Window.GetType().FullName;            
         }
      }
      #endregion
   }
}
