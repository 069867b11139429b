using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Window that displays the content of a <see cref="PopupControl"/>.
    /// Its static constructor overrides the default style key property for this control.
    /// </summary>
	public class PopupWindow : Valrolor.Windows.ValrolorWindow , INotifyPropertyChanged
    {
        /// <summary>
        /// Filled by PopupControl with popups owned by this window, and closed from this window's
        /// Closing handler.
        /// </summary>
        internal List<PopupWindow> ChildPopupWindows { get; } = new List<PopupWindow>();

        /// <summary>
        /// Gets or sets a value indicating if the window should stay open.
        /// </summary>
        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }
        /// <summary>
        /// StaysOpenProperty
        /// </summary>
        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register("StaysOpen", typeof(bool), typeof(PopupWindow), new PropertyMetadata(false));

        /// <summary>
        /// NumberOfOpenChildContextMenus
        /// </summary>
        private int _numberOfOpenChildContextMenus;

        /// <summary>
        /// Gets or sets the number of open child ContextMenus
        /// </summary>
        public int NumberOfOpenChildContextMenus
        {
            get { return _numberOfOpenChildContextMenus; }
            set
            {
                // The event is raised only on an actual change. Each change makes PopupControl
                // re-check whether the window may close.
                if(value != _numberOfOpenChildContextMenus)
                {
                    _numberOfOpenChildContextMenus = value;
                    OnPropertyChanged("NumberOfOpenChildContextMenus");
                }
            }
        }


        /// <summary>
        /// This static constructor overrides the default style key property for the <see cref = "PopupWindow"/> element,
        /// which instructs WPF to find and apply a style for this control in Generic.xaml.
        /// </summary>
        static PopupWindow()
        {
            // WPF assumes each control has a special dependency property (named DefaultStyleKeyProperty)
            // that associates it with a particular style in the Generic.xaml resource.
            // We need to override this because WPF doesn't know about this style, because we've created a completely new user control class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupWindow), new FrameworkPropertyMetadata(typeof(PopupWindow)));
        }

        public PopupWindow()
        {
            IsApplicationWindow = false;
            // This is only the default. PopupControl overwrites it with its WindowResizeMode
            // before showing.
            ResizeMode = ResizeMode.NoResize;
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// OnPropertyChanged
        /// </summary>
        /// <param name="propertyName"></param> 
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = _propertyChanged;
            // A null property name raises no event at all, so a general refresh notification
            // cannot be sent through this method.
            if (handler != null && propertyName != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
		/// PropertyChanged
		/// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }        
        #endregion INotifyPropertyChanged
    }
}
