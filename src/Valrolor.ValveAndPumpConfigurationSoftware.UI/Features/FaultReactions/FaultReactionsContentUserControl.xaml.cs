using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    /// <summary>
    /// Interaction logic for FaultReactionsContentUserControl.xaml
    /// </summary>
    public partial class FaultReactionsContentUserControl : UserControl
    {
        #region Constructors (1)

        public FaultReactionsContentUserControl()
        {
            InitializeComponent();

            IsVisibleChanged += (s, a) =>
            {
                if (IsVisible)
                {
                    // Runs on every change to visible, each time on a new thread. After the first
                    // run the list is already visible and the assignment changes nothing.
                    new Thread(() =>
                    {
                        // HINT:
                        // Without delay, the scroll viewer has either no width nor height, so
                        // the user control's length later has a wrong value.
                        // Such a weird behavior also happens if ListView is not hidden at
                        // application startup.
                        Thread.Sleep(500);
                        // The ListView belongs to the UI thread, so the change is marshalled
                        // there. Setting it directly from this worker thread would throw.
                        Dispatcher.Invoke(() => ListView.Visibility = Visibility.Visible);
                    }).Start();
                }
            };
        }

        #endregion Constructors

        #region Methods (1)

        // Private Methods (1) 

        private void OnListViewScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            // Keeps both upper scroll viewers horizontally aligned with the list as it scrolls.
            ScrollViewer1.ScrollToHorizontalOffset(args.HorizontalOffset);
            ScrollViewer2.ScrollToHorizontalOffset(args.HorizontalOffset);
        }

        #endregion Methods
    }
}
