/*
 * Main application window. When the user closes it with unsaved device configuration, it asks
 * through a save dialog. Two flags coordinate the Closing handler, the dialog callback and
 * CloseWithoutNotification: _closeWindow lets a close through without the check, and
 * _isCloseWindowInProgress refuses new close attempts while the dialog is pending. A cancelled
 * close is finished later when the callback calls Close() again, which runs the Closing handler a
 * second time. The title is built from the assembly's file version and rebuilt whenever the
 * localization culture changes.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Diagnostics;
using Valrolor.Common;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.SaveChanges;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    public partial class MainWindow : ValrolorWindow
    {
        /// <summary>
        /// When true, the next Closing event skips the unsaved-changes check; it is set only just
        /// before a deliberate Close().
        /// </summary>
        private bool _closeWindow;
        private bool _isCloseWindowInProgress;

        public MainWindow()
        {
            this.InitializeComponent();

            this.DataContext = new MainViewModel();

            this.Closing += (s, a) =>
            {
                // Set by CloseWithoutNotification or by the dialog callback, so the Close() they
                // issue is not intercepted again.
                if (_closeWindow) { return; }

                //Check if there is a previous close factor in progress
                if (_isCloseWindowInProgress)
                {
                    // A close requested while the save dialog is still pending is refused, so a
                    // second dialog is not opened.
                    a.Cancel = true;
                    return;
                }

                _isCloseWindowInProgress = true;

                //only consider devices which are not simulated.
                //Simulated devices are not relevant for check if configuration changed.
                var deviceShellsWithNotSimulatedDevices = DeviceShellDetector.Current.DeviceShells;

                bool isAnyConfigurationChanged = false;

                foreach (var deviceShell in deviceShellsWithNotSimulatedDevices)
                {
                    // The first non-virtual shell whose monitor reports a change decides the
                    // result; shells without a model or monitor count as unchanged.
                    if(deviceShell.DeviceModel != null && 
                        deviceShell.DeviceModel.ConfigurationChangeMonitor != null &&
                        deviceShell.DeviceModel.ConfigurationChangeMonitor.IsConfigurationChanged &&
                        deviceShell.DeviceConnectionType != DeviceConnectionType.Virtual)
                    {
                        isAnyConfigurationChanged = true;
                        break;
                    }
                }

                if (isAnyConfigurationChanged)
                {
                    // The close is cancelled here and redone from the dialog callback only if the
                    // user does not press cancel.
                    a.Cancel = true;
                    SaveChangesWindow saveChangesWindow = new SaveChangesWindow() { Owner = this };
                    ShowDialogWindow(saveChangesWindow, window =>
                    {
                        // Reset first so that, after a cancel, a later close attempt runs the
                        // whole check again.
                        _isCloseWindowInProgress = false;
                        saveChangesWindow = window as SaveChangesWindow;
                        if (saveChangesWindow != null)
                        {
                            if (saveChangesWindow.IsCancelPressed == false)
                            {
                                // Must be set before Close() so the re-entered Closing handler
                                // returns at once instead of asking again.
                                _closeWindow = true;
                                Close();
                            }
                        }
                    });
                }
                else
                {
                    _isCloseWindowInProgress = false;
                }

            };

            this.Closed += (s, a) =>
                {
                    (this.DataContext as MainViewModel).SelectedDeviceShell = null;//dispose memory

                    AutoResetEventMonitor.Current.SignalAll();//signal all pending threads
                };

            this.KeyDown += (s, a) =>
            {
                if (a.Key == System.Windows.Input.Key.F6)
                {
                    var viewModel = this.DataContext as MainViewModel;
                    // The as-cast guards against a DataContext that is not a MainViewModel; below
                    // Developer level F6 does nothing.
                    if (viewModel != null && viewModel.UserLevel == UserLevel.Developer)
                    {
                        MainViewModel.ShowDeveloperMessagesWindowCommand.Execute(null);
                    }
                }
            };

        }

        public void CloseWithoutNotification()
        {
            _closeWindow = true;

            Close();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.Title = this.CreateMainWindowTitle();

            // The leading title text comes from a localized resource, so it is rebuilt on every
            // culture change.
            LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCultureChanged += (s, a) =>
            {
                this.Title = this.CreateMainWindowTitle();
            };
        }

        /// <summary>
        /// Example: title resource "T", version 2.3.4, product name "Foo Beta 2": "BETA" is found,
        /// its index in the upper-cased name cuts the original name, giving "T 2.3.4 Beta 2"; a
        /// plain release name gives "T 2.3".
        /// </summary>
        private String CreateMainWindowTitle()
        {
            var fullPathOfTheAssemblyFile = Assembly.GetExecutingAssembly().Location;
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(fullPathOfTheAssemblyFile);
            var productName = fileVersionInfo.ProductName;


            StringBuilder titleBuilder = new StringBuilder(Properties.Resources.MainWindow_Title);
            titleBuilder.Append(" ");
            titleBuilder.Append(fileVersionInfo.ProductMajorPart);
            titleBuilder.Append(".");
            titleBuilder.Append(fileVersionInfo.ProductMinorPart);

            //only show build version if this is a beta, alpha, test or rc release.
            //Prerelease flag is not shown if this is a release.
            if (productName.ToUpper().Contains("BETA"))
            {
                titleBuilder.Append(".");
                titleBuilder.Append(fileVersionInfo.ProductBuildPart);

                titleBuilder.Append(" ");
                titleBuilder.Append(productName.Substring(productName.ToUpper().IndexOf("BETA")));
            }

            // The marker checks are independent ifs, so a name containing several markers appends
            // the build part and a suffix once per match.
            if (productName.ToUpper().Contains("ALPHA"))
            {
                titleBuilder.Append(".");
                titleBuilder.Append(fileVersionInfo.ProductBuildPart);

                titleBuilder.Append(" ");
                titleBuilder.Append(productName.Substring(productName.ToUpper().IndexOf("ALPHA")));
            }
            if (productName.ToUpper().Contains("RC"))
            {
                titleBuilder.Append(".");
                titleBuilder.Append(fileVersionInfo.ProductBuildPart);

                titleBuilder.Append(" ");
                titleBuilder.Append(productName.Substring(productName.ToUpper().IndexOf("RC")));
            }
            if (productName.ToUpper().Contains("TEST"))
            {
                titleBuilder.Append(".");
                titleBuilder.Append(fileVersionInfo.ProductBuildPart);

                titleBuilder.Append(" ");
                titleBuilder.Append(productName.Substring(productName.ToUpper().IndexOf("TEST")));
            }

            return titleBuilder.ToString();
        }
    }
}
