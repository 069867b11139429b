/*
 * Wraps popup content with a draggable border, a resize grip when the template has one, and
 * stays-open handling that survives clicks inside the popup. When the template is applied inside a
 * Popup, a hidden zero-size Thumb receives mouse-downs from the drag border and moves the popup by
 * its drag deltas. The offsets reset when the popup closes, and IsOpen is cleared when the
 * placement target is hidden. A mouse press inside the popup forces the Popup's StaysOpen to true
 * until release, and also this control's StaysOpen unless the press is on the stays-open check
 * box; meanwhile VisualStaysOpen keeps the chosen value. The resize grip changes the size within
 * the minimum and maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class PopupContentControl : HeaderedContentControl
    {
        #region Fields

        /// <summary>
        /// True between a mouse-down and mouse-up inside the popup; while set, changes to
        /// VisualStaysOpen are not copied into StaysOpen.
        /// </summary>
        private bool _lock;

        /// <summary>
        /// Until the first resize, the minimum size has not yet been taken from the actual size.
        /// </summary>
        private bool _isFirstResize = true;

        private Thumb? _resizeGrip;

        #endregion

        #region Properties

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(PopupContentControl), new UIPropertyMetadata(false));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register("StaysOpen", typeof(bool), typeof(PopupContentControl), new PropertyMetadata(false));

        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }

        /// <summary>
        /// VisualStaysOpen holds the value to show and keep; outside a locked press, each change to
        /// it is copied into StaysOpen.
        /// </summary>
        public static readonly DependencyProperty VisualStaysOpenProperty =
            DependencyProperty.Register(
                "VisualStaysOpen",
                typeof(bool),
                typeof(PopupContentControl),
                new PropertyMetadata(
                    false,
                    (s, a) =>
                    {
                        var popup = s as PopupContentControl;
                        if (popup != null)
                        {
                            if (popup._lock == false)
                                popup.StaysOpen = popup.VisualStaysOpen;
                        }
                    }));

        public bool VisualStaysOpen
        {
            get { return (bool)GetValue(VisualStaysOpenProperty); }
            set { SetValue(VisualStaysOpenProperty, value); }
        }

        public static readonly DependencyProperty ShowStaysOpenCheckBoxProperty =
            DependencyProperty.Register("ShowStaysOpenCheckBox", typeof(bool), typeof(PopupContentControl), new PropertyMetadata(true));

        public bool ShowStaysOpenCheckBox
        {
            get { return (bool)GetValue(ShowStaysOpenCheckBoxProperty); }
            set { SetValue(ShowStaysOpenCheckBoxProperty, value); }
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Dragging and stays-open handling are only set up when the template has mainGrid and
            // dragBorder parts and a Popup is found above the control.
            var grid = this.Template.FindName("mainGrid", this) as Grid;

            if (grid != null)
            {
                var dragBorder = this.Template.FindName("dragBorder", this) as System.Windows.Controls.Border;

                if (dragBorder != null)
                {

                    var popup = ViewModelBase.FindParent<Popup>(this);

                    if (popup != null)
                    {
                        var oParrentWindow = ViewModelBase.FindParent<Window>(popup);
                        if (oParrentWindow != null)
                        {
                            // The parent window's mouse-up puts back the Popup's StaysOpen saved
                            // at the last mouse-down inside the popup, then clears the saved value
                            // so it is restored once.
                            oParrentWindow.PreviewMouseUp += (s1, a1) =>
                            {
                                if (_originalStayOpen != null)
                                {
                                    popup.StaysOpen = _originalStayOpen.Value;
                                    _originalStayOpen = null;
                                }
                            };
                        }

                        // A zero-size Thumb turns mouse-downs on the border into DragDelta events
                        // without showing anything.
                        var thumb = new System.Windows.Controls.Primitives.Thumb() { Width = 0, Height = 0 };
                        grid.Children.Add(thumb);

                        dragBorder.MouseDown += (sender, args) =>
                        {
                            // Redirect mouse events to the thumb to avoid drag issues if a child form element is on the border.
                            thumb.RaiseEvent(args);
                        };

                        thumb.DragDelta += (sender, args) =>
                        {
                            popup.HorizontalOffset += args.HorizontalChange;
                            popup.VerticalOffset += args.VerticalChange;
                        };


                        // When the popup opens, the element recorded as focused in its focus scope
                        // gets logical and keyboard focus again.
                        popup.Opened += (s, a) =>
                        {
                            var focusedElement = System.Windows.Input.FocusManager.GetFocusedElement(popup) as IInputElement;
                            if (focusedElement != null)
                            {
                                focusedElement.Focus();
                                System.Windows.Input.Keyboard.Focus(focusedElement);
                            }
                        };

                        popup.PreviewMouseDown += (s, a) =>
                        {
                            // Remember the original stays open
                            _originalStayOpen = popup.StaysOpen;
                            // This stays true until the parent window's mouse-up restores the
                            // saved value.
                            popup.StaysOpen = true;

                            // Check if click target is a CheckBox or we are already in the "lock" mode
                            if (_lock == false && (a.OriginalSource as CheckBox)?.Name != "StaysOpenCheckBox")
                            {
                                // A click on the check box named StaysOpenCheckBox takes no lock,
                                // so its change to VisualStaysOpen is copied into StaysOpen at
                                // once. Any other click saves StaysOpen into VisualStaysOpen,
                                // which the lock keeps from being copied back, and forces
                                // StaysOpen true.
                                _lock = true;
                                VisualStaysOpen = StaysOpen;
                                StaysOpen = true;
                            }
                        };

                        // Ends the lock taken at mouse-down and puts back the kept value; a
                        // mouse-up without a lock, such as after a check box click, changes
                        // nothing.
                        popup.PreviewMouseUp += (s, a) =>
                        {
                            if (_lock == false)
                                return;

                            _lock = false;
                            StaysOpen = VisualStaysOpen;
                        };

                        popup.Closed += (s, a) =>
                        {
                            // Resetting the offsets makes the next opening appear at the plain
                            // placement position, not where the popup was last dragged.
                            popup.HorizontalOffset = 0;
                            popup.VerticalOffset = 0;
                        };

                        if (popup.PlacementTarget != null)
                        {
                            // This is wired only when a placement target is set at template time;
                            // hiding the target closes the popup through IsOpen.
                            popup.PlacementTarget.IsVisibleChanged += (s, a) =>
                            {
                                if (popup.PlacementTarget.IsVisible == false)
                                    IsOpen = false;
                            };
                        }
                    }
                }
            }


            // Detaching from the previous grip keeps a re-applied template from leaving the old
            // grip wired to this control.
            if (_resizeGrip != null)
                _resizeGrip.DragDelta -= hanldeResizeGripDragDelta;

            _resizeGrip = Template.FindName("PART_ResizeGrip", this) as Thumb;

            if (_resizeGrip != null)
            {
                _resizeGrip.DragDelta += hanldeResizeGripDragDelta;
                if (Parent is Popup && (Parent as Popup).Placement == PlacementMode.MousePoint && (Parent as Popup).Placement == PlacementMode.Mouse)
                {
                    _resizeGrip.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Popup StaysOpen saved at mouse-down, or null when there is nothing to restore.
        /// </summary>
        private bool? _originalStayOpen;

        private void hanldeResizeGripDragDelta(object sender, DragDeltaEventArgs args)
        {
            // Resizing is skipped only when the parent is a Popup placed other than at the mouse
            // point; with no Popup parent it always runs.
            if (Parent is Popup && (Parent as Popup).Placement != PlacementMode.MousePoint)
                return;


            // The size at the first drag becomes the minimum, so the control cannot be made
            // smaller than it was then.
            if (_isFirstResize)
            {
                MinHeight = ActualHeight;
                MinWidth = ActualWidth;
                _isFirstResize = false;
            }

            // The new size is the actual size plus the drag change, clamped to the minimum and
            // maximum. For example, height 300 with +40 gives 340, while -80 on the first drag
            // stays at 300.
            Height = Math.Min(MaxHeight, Math.Max(MinHeight, ActualHeight + args.VerticalChange));
            Width = Math.Min(MaxWidth, Math.Max(MinWidth, ActualWidth + args.HorizontalChange));
        }

        #endregion

        #region Constructors

        static PopupContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupContentControl), new FrameworkPropertyMetadata(typeof(PopupContentControl)));
        }

        #endregion
    }
}
