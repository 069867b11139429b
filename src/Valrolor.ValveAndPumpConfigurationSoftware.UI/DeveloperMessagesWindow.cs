/*
 * Displays a single instance of a developer window with two tabs: tab 0 shows the time measurement
 * log, and tab 1 shows the developer messages kept by StatusReporter. The F7 key turns developer
 * messages on or off. F8 clears whichever tab is selected, and Ctrl+C copies that tab's lines to
 * the clipboard. ShowDeveloperMessagesWindow keeps the one open window in Current, and the Closed
 * handler resets it so the next call builds a fresh window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Valrolor.Common;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    /// <summary>
    /// Interaction logic for DeveloperMessagesWindow.xaml
    /// </summary>
    public partial class DeveloperMessagesWindow
    {
        #region Constructor

        private DeveloperMessagesWindow()
        {
            InitializeComponent();

            KeyDown += (s, a) =>
            {
                if (a.Key == Key.F7)
                {
                    // This message is logged before the toggle, so it reads "deactivated" only
                    // when switching off; the message after the toggle reads "activated" only when
                    // switching on, and the unused one gets an empty argument.
                    StatusReporter.Current.AddDeveloperMessage("Developer Messages {0}", StatusReporter.Current.DeveloperMessageActivated ? "deactivated" : "");
                    StatusReporter.Current.DeveloperMessageActivated = ! StatusReporter.Current.DeveloperMessageActivated;
                    StatusReporter.Current.AddDeveloperMessage("Developer Messages {0}", StatusReporter.Current.DeveloperMessageActivated ? "activated" : "");
                }

                if (a.Key == Key.F8)
                {
                    if (TabControl.SelectedIndex == 0)
                    {
                        TimeMeasurementLog.Clear();
                    }
                    else if (TabControl.SelectedIndex == 1)
                    {
                        StatusReporter.Current.ClearDeveloperMessage();
                        // Clearing removes the state line too, so the current on/off state is
                        // written back as the first entry.
                        StatusReporter.Current.AddDeveloperMessage("Developer Messages {0}", StatusReporter.Current.DeveloperMessageActivated ? "activated" : "deactivated");                            
                    }
                }

                if (a.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (TabControl.SelectedIndex == 0)
                    {
                        // Lines are joined with CRLF so the copied text pastes as one entry per
                        // line in Windows editors.
                        Clipboard.SetText(string.Join("\r\n", TimeMeasurementLog.Measurements.Select(x => x.Message)));
                    }
                    else if (TabControl.SelectedIndex == 1)
                    {
                        Clipboard.SetText(string.Join("\r\n", StatusReporter.Current.DeveloperMessages));
                    }
                }
                };
        }

        #endregion
        
        #region Methods

        public static void ShowDeveloperMessagesWindow()
        {
            // A second call never opens another window; it restores a minimized window and focuses
            // the existing one.
            if (Current != null)
            {
                if (Current.WindowState == WindowState.Minimized)
                {
                    Current.WindowState = WindowState.Normal;
                }

                Current.Focus();                
            }
            else
            {
                // Setting Owner ties the window to the main window, so it stays above the main
                // window and closes when the main window closes.
                Current = new DeveloperMessagesWindow { Owner = App.CurrentApp.MainWindow };

                Current.Closed += Current_Closed;

                Current.Show();
            }            
        }

        #endregion

        #region Event handling methods

        private static void Current_Closed(object sender, EventArgs args)
        {
            // The handler is detached before Current is cleared, so the closed window keeps no
            // reference back to this class.
            Current.Closed -= Current_Closed;
            Current = null;
        }

        #endregion
        #region Properties

        private static DeveloperMessagesWindow Current { get; set; }

        #endregion
    }
}
