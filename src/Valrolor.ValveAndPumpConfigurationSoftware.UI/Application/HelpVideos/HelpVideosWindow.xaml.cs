/*
 * Code-behind for the help videos window. It sets a HelpVideosViewModel as the data context and
 * makes sure the embedded browser is blanked before this window closes, including when the main
 * window is the one closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.HelpVideos
{
    /// <summary>
    /// Interaction logic for HelpVideosWindow.xaml
    /// </summary>
    public partial class HelpVideosWindow : Valrolor.Windows.ValrolorWindow
    {
        public HelpVideosWindow()
        {
            bool closeAfterStop = false;
            this.InitializeComponent();
            this.DataContext = new HelpVideosViewModel();
            // When the main window starts to close, its close is cancelled and this window closes
            // first. The shared closeAfterStop flag then lets the later close attempt pass
            // through.
            CancelEventHandler mainWindowClosing = (s, a) =>
            {
                if (closeAfterStop)
                {
                    return;
                }
                closeAfterStop = true;
                this.Close();
                a.Cancel = true;
            };
            App.CurrentApp.MainWindow.Closing += mainWindowClosing;
            this.Closed += (s, a) => App.CurrentApp.MainWindow.Closing -= mainWindowClosing;
            this.Closing += (s, a) =>
            {
                this.stopVideoThreadSafe();
                if (closeAfterStop)
                {
                    // After a 100 ms background pause, the completion handler runs back on the UI
                    // thread and closes the main window again once the browser has been blanked.
                    using (var worker = new BackgroundWorker())
                    {
                        worker.DoWork += (s1, a1) => { Thread.Sleep(100); };
                        worker.RunWorkerCompleted += (s1, a1) => { App.CurrentApp.MainWindow.Close(); };
                        worker.RunWorkerAsync();
                    }
                }
            };
        }

        private void stopVideoThreadSafe()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.stopVideo();
            }
            else
            {
                this.Dispatcher.Invoke(() => this.stopVideo());
            }
        }

        private void stopVideo()
        {
            this.Browser.Navigate(new Uri("about:blank"));
            this.Browser.Visibility = Visibility.Collapsed;
        }
    }
}
