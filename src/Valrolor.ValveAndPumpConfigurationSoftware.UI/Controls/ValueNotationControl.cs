using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Valrolor.Windows;
using System.Threading;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Base for editable value fields. It ties itself to its ValueNotationViewModel and shows an
    /// error overlay until the user clicks elsewhere, presses a key or focus leaves the window.
    /// </summary>
    public abstract class ValueNotationControl : Control
    {
        #region //////// Properties ////////

        // Track current ErrorAdorner instance
        ErrorAdorner _currentAdorner;

        public static readonly DependencyProperty ShowInEditModeProperty = DependencyProperty.Register("ShowInEditMode", typeof(bool), typeof(ValueNotationControl), new PropertyMetadata(true));

        public bool ShowInEditMode
        {
            get { return (bool)GetValue(ShowInEditModeProperty); }
            set { SetValue(ShowInEditModeProperty, value); }
        }

        /// <summary>
        /// Element that is handed to the view model as context for error decoration
        /// </summary>
        public static readonly DependencyProperty ReferenceElementProperty = DependencyProperty.Register(nameof(ReferenceElement), typeof(FrameworkElement), typeof(ValueNotationControl), new PropertyMetadata(null, onReferenceElementChanged));

        /// <summary>
        /// see ReferenceElementProperty
        /// </summary>
        /// <value>The reference element.</value>
        public FrameworkElement ReferenceElement
        {
            get { return (FrameworkElement)GetValue(ReferenceElementProperty); }
            set { SetValue(ReferenceElementProperty, value); }
        }


        /// <summary>
        /// This is null when DataContext is not a ValueNotationViewModel, and every use checks for
        /// that.
        /// </summary>
        protected ValueNotationViewModel ViewModel
        {
            get { return DataContext as ValueNotationViewModel; }
        }
        #endregion
        
        #region //////// Construction ////////

        /// <summary>
        /// The hooks below keep only the current view model pointing back at this control. The old
        /// one loses its ErrorAction, so its errors no longer draw here.
        /// </summary>
        protected ValueNotationControl() : base()
        {
            // Figure out if user is not modifying fields.  We want to apply existing value
            // back into the textbox when that happens.

            DataContextChanged += (s, a) =>
            {
                // Remove data binding from previous context
                if (a.OldValue is ValueNotationViewModel)
                {
                    ((ValueNotationViewModel)a.OldValue).ValueNotationControl = null;
                    ((ValueNotationViewModel)a.OldValue).ErrorAction         = null;
                }
                // Properly set back reference
                if (a.NewValue is ValueNotationViewModel)
                {
                    ((ValueNotationViewModel)a.NewValue).ValueNotationControl = this;
                    ((ValueNotationViewModel)a.NewValue).ErrorAction =
                        x =>
                        {
                            // Invoke runs the adorner code on this control's UI thread whichever
                            // thread raises the error, and blocks that thread until it finishes.
                            Dispatcher.Invoke(() =>
                                {
                                    // On error, add Adorner to display error message, but only if there's no currently existent error adorner
                                    addErrorAdorner(new Common.LocalizedString(() => x.Message));
                                });
                        };
                }
            };
            // The value is refreshed on hover only while not editing, so text being typed is not
            // overwritten.
            MouseEnter += (s, a) => { if (!IsKeyboardFocusWithin && ViewModel != null) ViewModel.Update(true); };
            // Gaining focus refreshes the value. Losing it clears the overlay and reloads.
            IsKeyboardFocusWithinChanged += (s, a) =>
            {
                if (IsKeyboardFocusWithin)
                {
                    if (ViewModel != null)
                        ViewModel.Update(true);
                }
                else
                    removeErrorAdroner(true);
            };
            // Escape drops the overlay and reloads the device value. Focus is set again from a
            // separate thread after 50 ms, outside the current key event, and only for
            // TextValueNotationControl.
            PreviewKeyDown += (s, a) =>
            {
                if (a.Key == Key.Escape)
                {
                    // Discard the error message and update the displayed value
                    removeErrorAdroner(true);
                    if (ViewModel != null)
                        ViewModel.Update(true);
                    // Set the focus again after a short delay
                    new Thread(new ThreadStart(() => { Thread.Sleep(50); Dispatcher.Invoke(() => { if (this is TextValueNotationControl) ((TextValueNotationControl)this).SetFocus(); }); }))
                        .Start();
                }
                else
                {
                    // Any other key clears the overlay without reloading, so the text the user is
                    // typing is kept.
                    removeErrorAdroner(false);
                    if (a.Key == Key.Enter || a.Key == Key.Return)
                    {
                        if (this is TextValueNotationControl)
                            ((TextValueNotationControl)this).SetFocus();
                    }
                }
            };
        }

        #endregion

        #region //////// Error control ////////

        /// <summary>
        /// To be called when error adorner for this control is already shown. Overridden by each control
        /// to fit in their special type
        /// </summary>
        internal virtual void OnErrorAdornerShown()
        {

        }

        /// <summary>
        /// Adds an error Adorner onto the AdornerLayer of this, if there is not already an instance of that Adorner
        /// </summary>
        /// <param name="errorMessage"></param>
        void addErrorAdorner(Common.LocalizedString errorMessage)
        {
            // Only one overlay is shown at a time. While one is shown, further errors are dropped
            // and the first message stays.
            if(_currentAdorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                _currentAdorner = new ErrorAdorner(this);
                _currentAdorner.ErrorMessage = errorMessage;
                // Clicks pass through the overlay to the elements beneath it.
                _currentAdorner.IsHitTestVisible = false;
                // Without an adorner layer nothing is drawn, but _currentAdorner stays set, so
                // later errors are still ignored until it is removed.
                if (layer != null)
                    layer.Add(_currentAdorner);

                // The handlers sit on the whole window so a click or a focus loss anywhere can
                // dismiss the overlay. removeErrorAdroner detaches the same three.
                Window window = Window.GetWindow(this);
                if(window != null)
                {
                    window.LostKeyboardFocus += ParentWindow_LostKeyboardFocus;
                    window.PreviewMouseLeftButtonDown += ParentWindow_PreviewMouseLeftButtonDown;
                    window.PreviewMouseRightButtonDown += ParentWindow_PreviewMouseRightButtonDown;
                }
            }
        }

        /// <summary>
        /// Removes the current error adroner, if there even is one
        /// </summary>
        /// <param name="reload">Whether to also reload all data from the control</param>
        void removeErrorAdroner(bool reload = true)
        {
            if (_currentAdorner != null)
            {
                // The reload runs before removal, so rejected text gives way to the device value.
                if (reload && ViewModel != null)
                    ViewModel.Update(true);
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                    layer.Remove(_currentAdorner);
                _currentAdorner = null;

                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    window.LostKeyboardFocus -= ParentWindow_LostKeyboardFocus;
                    window.PreviewMouseLeftButtonDown -= ParentWindow_PreviewMouseLeftButtonDown;
                    window.PreviewMouseRightButtonDown -= ParentWindow_PreviewMouseRightButtonDown;
                }
            }
        }

        void ParentWindow_LostKeyboardFocus(object sender, RoutedEventArgs args)
        {
           removeErrorAdroner();
        }

        void ParentWindow_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            // Clicks inside this control keep the overlay. Clicks elsewhere remove it and reload.
            if(!IsParent(args.OriginalSource as DependencyObject))
                removeErrorAdroner();
        }

        void ParentWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (!IsParent(args.OriginalSource as DependencyObject))
                removeErrorAdroner();
        }

        /// <summary>
        /// Checks if element is a child of `this`
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        bool IsParent(DependencyObject element)
        {
            // True when element is this control or one of its visual descendants. It walks up one
            // parent per call and returns false past the root.
            if (element == null)
                return false;
            if (element == this)
                return true;

            return IsParent(VisualTreeHelper.GetParent(element));
        }

        #endregion

        /// <summary>
        /// The element is forwarded only if a view model is attached at that moment. Commit hands
        /// it to the error decoration service.
        /// </summary>
        private static void onReferenceElementChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is ValueNotationControl control && control.ViewModel != null)
            {
                control.ViewModel.ReferenceElement = args.NewValue as FrameworkElement;
            }
        }
    }
}
