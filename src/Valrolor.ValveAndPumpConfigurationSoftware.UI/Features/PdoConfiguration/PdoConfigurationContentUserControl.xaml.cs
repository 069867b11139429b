using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    /// <summary>
    /// Provides UI for the PDO configuration feature.
    /// </summary>
    public partial class PdoConfigurationContentUserControl : UserControl
    {
        /// <summary>
        /// Last accepted horizontal offset, a multiple of 160 or the end offset, used to undo
        /// scrolls that land between steps.
        /// </summary>
        private double _lastOffset;

        public PdoConfigurationContentUserControl()
        {
            InitializeComponent();

            ScrollViewer.ScrollChanged += (s, a) => 
            {
                // Offsets off the 160 grid, other than the end offset, are reverted, e.g. 320 is
                // kept but 330 snaps back to the previous offset.
                if (ScrollViewer.HorizontalOffset % 160 > 0 && ScrollViewer.HorizontalOffset != ScrollViewer.ScrollableWidth)
                {
                    ScrollViewer.ScrollToHorizontalOffset(_lastOffset);
                    return;
                }

                // Scroll buttons appear only when content is wider than the view; on first
                // appearance the view resets to the start.
                if (ScrollViewer.ExtentWidth > ScrollViewer.ActualWidth)
                {
                    if (ScrollLeftButton.Visibility == Visibility.Hidden)
                    {
                        ScrollViewer.ScrollToHorizontalOffset(0);
                        ScrollLeftButton.Visibility = Visibility.Visible;
                        ScrollRightButton.Visibility = Visibility.Visible;
                        ScrollLeftButton.Opacity = 0;
                        ScrollRightButton.Opacity = 1;
                    }
                    else if (ScrollViewer.HorizontalOffset == 0)
                    {
                        // Opacity 0 hides the button at the end already reached without changing
                        // the layout.
                        ScrollLeftButton.Opacity = 0;
                        ScrollRightButton.Opacity = 1;
                    }
                    else if (ScrollViewer.HorizontalOffset == ScrollViewer.ExtentWidth - ScrollViewer.ActualWidth)
                    {
                        ScrollLeftButton.Opacity = 1;
                        ScrollRightButton.Opacity = 0;
                    }
                    else
                    {
                        ScrollLeftButton.Opacity = 1;
                        ScrollRightButton.Opacity = 1;
                    }
                }
                else
                {
                    ScrollLeftButton.Visibility = Visibility.Hidden;
                    ScrollRightButton.Visibility = Visibility.Hidden;
                }

                _lastOffset = ScrollViewer.HorizontalOffset;
            };
        }

        private void scrollLeftButton_Click(object sender, RoutedEventArgs args)
        {
            // Moves back to the previous point on the 160 grid, matching the snap rule in ScrollChanged.
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset - (ScrollViewer.HorizontalOffset % 160 > 0 ? ScrollViewer.HorizontalOffset % 160 : 160));
        }

        private void scrollRightButton_Click(object sender, RoutedEventArgs args)
        {
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + 160);
        }
    }
}
