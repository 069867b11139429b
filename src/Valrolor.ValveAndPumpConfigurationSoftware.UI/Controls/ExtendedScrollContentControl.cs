using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>Content control with extended template for scrolling.</summary>
    public class ExtendedScrollContentControl : ContentControl
    {
        #region Public Fields

        /// <summary>Identifies the IsBottomScrollButtonVisible dependency property.</summary>
        public static readonly DependencyProperty IsBottomScrollButtonVisibleProperty;

        /// <summary>Identifies the IsTopScrollButtonVisible dependency property.</summary>
        public static readonly DependencyProperty IsTopScrollButtonVisibleProperty;

        #endregion Public Fields

        #region Constructors

        /// <summary>Initializes the <see cref="ExtendedScrollContentControl"/> class.</summary>
        static ExtendedScrollContentControl()
        {
            // Both flags start as false and are written only by ScrollViewer_ScrollChanged, so
            // they reflect the last scroll event and not the template's initial state.
            IsTopScrollButtonVisibleProperty = DependencyProperty.Register("IsTopScrollButtonVisible", typeof(bool), typeof(ExtendedScrollContentControl), new PropertyMetadata(false));
            IsBottomScrollButtonVisibleProperty = DependencyProperty.Register("IsBottomScrollButtonVisible", typeof(bool), typeof(ExtendedScrollContentControl), new PropertyMetadata(false));
            // The template is looked up by this type. It must provide PART_ScrollViewer,
            // PART_TopButton and PART_BottomButton, or scrolling is never wired.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedScrollContentControl), new FrameworkPropertyMetadata(typeof(ExtendedScrollContentControl)));
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>Gets or sets a value indicating whether the content can be scrolled down.</summary>
        public bool IsBottomScrollButtonVisible
        {
            get { return (bool)GetValue(IsBottomScrollButtonVisibleProperty); }
            set { SetValue(IsBottomScrollButtonVisibleProperty, value); }
        }

        /// <summary>Gets or sets a value indicating whether the content can be scrolled up.</summary>
        public bool IsTopScrollButtonVisible
        {
            get { return (bool)GetValue(IsTopScrollButtonVisibleProperty); }
            set { SetValue(IsTopScrollButtonVisibleProperty, value); }
        }

        #endregion Public Properties

        #region Private Properties

        /// <summary>Gets or sets the ScrollViewer of this instance.</summary>
        private ScrollViewer ScrollViewer { get; set; }

        /// <summary>Gets or sets the down button.</summary>
        private RepeatButton BottomButton { get; set; }

        /// <summary>Gets or sets the up button.</summary>
        private RepeatButton TopButton { get; set; }

        #endregion Private Properties

        #region Public Methods

        /// <summary>When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.</summary>
        public override void OnApplyTemplate()
        {
            // The template can be applied more than once. Handlers were attached only when all
            // three parts existed, so they are detached under the same condition before the parts
            // are replaced.
            if (ScrollViewer != null
                && TopButton != null
                && BottomButton != null)
            {
                BottomButton.Click -= BottomButton_Click;
                TopButton.Click -= TopButton_Click;
                ScrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
            }

            // FindName gives null for a missing part, and the cast gives null for a part of the
            // wrong type. If any part is null, nothing is wired and the buttons do nothing.
            ScrollViewer = Template != null ? Template.FindName("PART_ScrollViewer", this) as ScrollViewer : null;
            TopButton = Template != null ? Template.FindName("PART_TopButton", this) as RepeatButton : null;
            BottomButton = Template != null ? Template.FindName("PART_BottomButton", this) as RepeatButton : null;

            // All three parts are required together, because the ScrollChanged handler uses them
            // without null checks.
            if (ScrollViewer != null
                && TopButton != null
                && BottomButton != null)
            {
                ScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
                TopButton.Click += TopButton_Click;
                BottomButton.Click += BottomButton_Click;
            }
        }

        /// <summary>Handles the Click event of the BottomButton control.</summary>
        /// <param name="sender">The button.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        public void BottomButton_Click(object sender, RoutedEventArgs args)
        {
            if (ScrollViewer != null)
            {
                // Each click, and each repeat while a RepeatButton is held, moves the content by
                // 20 device-independent units.
                ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + 20);
            }
        }

        /// <summary>Handles the Click event of the TopButton control.</summary>
        /// <param name="sender">The button.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        public void TopButton_Click(object sender, RoutedEventArgs args)
        {
            if (ScrollViewer != null)
            {
                ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - 20);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>Handles the ScrollChanged event of the ScrollViewer control.</summary>
        /// <param name="sender">The scroll viewer.</param>
        /// <param name="args">The <see cref="System.Windows.Controls.ScrollChangedEventArgs"/> instance containing the event data.</param>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            // The buttons are needed only while the content is taller than the visible area.
            if (ScrollViewer.ExtentHeight > ScrollViewer.ActualHeight)
            {
                // Collapsed is used only for the "content fits" state. Finding it here means the
                // content has just started to overflow, so the view resets to the top and only the
                // bottom button is shown.
                if (TopButton.Visibility == Visibility.Collapsed)
                {
                    TopButton.Height = 20;
                    BottomButton.Height = 20;
                    ScrollViewer.ScrollToVerticalOffset(0);

                    TopButton.Visibility = Visibility.Visible;
                    BottomButton.Visibility = Visibility.Visible;

                    // The top button is hidden by opacity and zero width instead of Collapsed.
                    // This keeps Collapsed meaning "no overflow", which the check above depends
                    // on.
                    TopButton.Opacity = 0;
                    TopButton.Width = 0;

                    BottomButton.Opacity = 1;
                    // NaN is Auto width and returns the sizing to layout.
                    BottomButton.Width = double.NaN;

                    IsTopScrollButtonVisible = false;
                    IsBottomScrollButtonVisible = true;
                }
                else
                {
                    // An offset of zero means the view is at the top, where scrolling up is
                    // impossible.
                    if (Math.Abs(ScrollViewer.VerticalOffset) < double.Epsilon)
                    {
                        TopButton.Opacity = 0;
                        TopButton.Width = 0;

                        BottomButton.Opacity = 1;
                        BottomButton.Width = double.NaN;

                        IsTopScrollButtonVisible = false;
                        IsBottomScrollButtonVisible = true;
                    }
                    else
                    {
                        // The largest offset is ExtentHeight minus ActualHeight. Example: an
                        // extent of 500 with a height of 300 puts the bottom at 200. Only an
                        // offset that equal counts as the bottom; anything below it shows both
                        // buttons.
                        if (Math.Abs(ScrollViewer.VerticalOffset - (ScrollViewer.ExtentHeight - ScrollViewer.ActualHeight)) < double.Epsilon)
                        {
                            TopButton.Opacity = 1;
                            TopButton.Width = double.NaN;

                            BottomButton.Opacity = 0;
                            BottomButton.Width = 0;

                            IsTopScrollButtonVisible = true;
                            IsBottomScrollButtonVisible = false;
                        }
                        else
                        {
                            TopButton.Opacity = 1;
                            TopButton.Width = double.NaN;

                            BottomButton.Opacity = 1;
                            BottomButton.Width = double.NaN;

                            IsTopScrollButtonVisible = true;
                            IsBottomScrollButtonVisible = true;
                        }
                    }
                }
            }
            else
            {
                // Without overflow, both buttons are collapsed and given zero height so they take
                // no space. The Collapsed state triggers the reset branch above once the content
                // overflows again.
                TopButton.Visibility = Visibility.Collapsed;
                BottomButton.Visibility = Visibility.Collapsed;

                TopButton.Height = 0;
                BottomButton.Height = 0;

                IsTopScrollButtonVisible = false;
                IsBottomScrollButtonVisible = false;
            }
        }

        #endregion Private Methods
    }
}
