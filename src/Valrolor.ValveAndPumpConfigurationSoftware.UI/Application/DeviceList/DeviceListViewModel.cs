/*
 * Exposes the detected device shells to the views through one shared instance, plus static
 * commands that select, deselect and remove a shell. The list is a sorted, filtered view over the
 * detector's DeviceShells collection. The scroll commands rotate that list by rewriting each
 * shell's SortIndex, and live sorting then reorders the view. The selection itself is stored on
 * the MainViewModel found in the main window's DataContext. When the detector's initialized shells
 * change, a background thread waits a second and may then auto-select the first Valrolor device on
 * the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Message;
using Valrolor.Windows;
using System.Windows;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList
{
    using ApplicationSettings = Valrolor.Common.ApplicationSettings;
    /// <summary>
    /// Lists all the connected devices.
    /// </summary>
    public class DeviceListViewModel : ViewModelBase
    {
        #region Constructors

        static DeviceListViewModel()
        {
            Current = new DeviceListViewModel();

            // A shell can be selected only if it is not additional, is configurable and has a
            // device model, and the main window's MainViewModel reports the license terms as
            // accepted; executing the command selects the shell and switches to the main screen.
            SelectDeviceShellCommand = new DelegateCommand<DeviceShell>(
                x => x != null && x.IsAdditional == false && x.IsConfigurable && x.DeviceModel != null && 
                    App.CurrentApp.MainWindow != null && App.CurrentApp.MainWindow.DataContext is MainViewModel && ((MainViewModel)App.CurrentApp.MainWindow.DataContext).AreLicenseTermsAccepted,
                x =>
                {
                    if (App.CurrentApp.MainWindow.DataContext is MainViewModel)
                    {
                        ((MainViewModel)App.CurrentApp.MainWindow.DataContext).SelectedDeviceShell = x;
                        ((MainViewModel)App.CurrentApp.MainWindow.DataContext).CurrentScreen = ApplicationScreen.MainScreen;
                    }
                });

            // Choosing a different shell replaces the selection; choosing the shell that is
            // already selected clears the selection, but only while the start screen is shown, and
            // otherwise nothing changes.
            DeselectDeviceShellCommand = new DelegateCommand<DeviceShell>(
                x => x != null && App.CurrentApp.MainWindow != null && App.CurrentApp.MainWindow.DataContext is MainViewModel,
                x =>
                {
                    if (App.CurrentApp.MainWindow.DataContext is MainViewModel)
                    {
                        if (((MainViewModel)App.CurrentApp.MainWindow.DataContext).SelectedDeviceShell != x)
                        {
                            ((MainViewModel)App.CurrentApp.MainWindow.DataContext).SelectedDeviceShell = x;
                        }
                        else if (((MainViewModel)App.CurrentApp.MainWindow.DataContext).CurrentScreen == ApplicationScreen.StartScreen)
                        {
                            ((MainViewModel)App.CurrentApp.MainWindow.DataContext).SelectedDeviceShell = null;
                        }
                    }
                });

            // The static flag blocks a second removal prompt while one is already open; the
            // MessageWindow receives the lambda that clears the flag again.
            RemoveDeviceShellCommand = new DelegateCommand<DeviceShell>(
                x => !_removeDeviceShellCommandExecuting,
                x =>
                {
                    _removeDeviceShellCommandExecuting = true;

                    var weakReference = new WeakReference<DeviceShell>(x);
                    var messageWindow = new MessageWindow(() => _removeDeviceShellCommandExecuting = false);
                    messageWindow.DataContext = new MessageWindowViewModel(
                        new LocalizedString(() => Properties.Resources.RemoveDeviceMessage_Title),
                        new LocalizedString(() => Properties.Resources.RemoveDeviceMessage_Message),
                        null,
                        new MessageWindowButton(() => 
                            {
                                // Removal runs on a new thread, so the detector's Remove call does
                                // not run on the UI thread when Yes is chosen.
                                new Thread(() => 
                                    {
                                        DeviceShell deviceShell;
                                        weakReference.TryGetTarget(out deviceShell);
                                        DeviceShellDetector.Current.Remove(deviceShell); 
                                    })
                                    .Start();
                            }, LocalizedString.Yes, isDefaultButton: true),
                        new MessageWindowButton(null, LocalizedString.No, isCancelButton: true));

                    ShowDialogWindow(messageWindow, App.CurrentApp.MainWindow);
                });

            (DeviceShellDetector.Current.InitializedDeviceShells as INotifyCollectionChanged).CollectionChanged +=
                (s, a) =>
                {
                    // The first Valrolor device is looked up in DeviceShells, not in the
                    // initialized collection whose change triggered this handler.
                    var firstValrolorDevice = DeviceShellDetector.Current.DeviceShells.FirstOrDefault(x => x.IsValrolorDevice());
                    if (firstValrolorDevice != null)
                    {
                        new Thread(() =>
                            {
                                System.Threading.Thread.Sleep(1000);
                                CheckForAutoConnect(firstValrolorDevice);
                            })
                            .Start();
                    }
                };
        }

        /// <summary>
        /// The constructor is private, so Current is the only instance; it uses the collection's
        /// default view, so every binding to that collection shares this sorting and filter.
        /// </summary>
        private DeviceListViewModel()
        {
            ScrollLeftCommand = new DelegateCommand(ScrollLeft);
            ScrollRightCommand = new DelegateCommand(ScrollRight);

            DeviceShells = CollectionViewSource.GetDefaultView(DeviceShellDetector.Current.DeviceShells);
            DeviceShells.SortDescriptions.Add(new SortDescription(nameof(DeviceShell.SortIndex), ListSortDirection.Ascending));
            DeviceShells.Filter = FilterDeviceShells;

            // Live sorting on SortIndex lets the changes made by ScrollLeft and ScrollRight
            // reorder the view without a Refresh; this step is skipped if the view lacks live
            // shaping.
            var liveShaping = DeviceShells as ICollectionViewLiveShaping;
            if (liveShaping != null)
            {
                liveShaping.IsLiveSorting = true;
                liveShaping.LiveSortingProperties.Add(nameof(DeviceShell.SortIndex));
            }

            var collectionAdapter = DeviceShellDetector.Current.InitializedDeviceShells as INotifyCollectionChanged;
            if (collectionAdapter != null)
            {
                // ShowValrolorOnlyOption is computed from the initialized shells, so a change to
                // them must be reported for it.
                collectionAdapter.CollectionChanged +=
                    (s, a) =>
                        {
                            OnPropertyChanged(nameof(ShowValrolorOnlyOption));
                        };
            }
        }

        #endregion


        #region Public Properties

        public static DeviceListViewModel Current { get; }

        public ICollectionView DeviceShells { get; }

        /// <summary>
        /// True only when at least one initialized shell is not a Valrolor device, that is, when
        /// the filter would hide something.
        /// </summary>
        public bool ShowValrolorOnlyOption => DeviceShellDetector.Current.InitializedDeviceShells.Any(x => !x.IsValrolorDevice());

        /// <summary>
        /// Stored in ApplicationSettings under the MainViewModel type and this property name, with
        /// false as the default; the setter passes a callback that raises the change and refreshes
        /// the view so FilterDeviceShells runs again.
        /// </summary>
        public bool ShowOnlyValrolorDevices
        {
            get { return ApplicationSettings.Get<MainViewModel, bool>(false, nameof(ShowOnlyValrolorDevices)); }
            set { ApplicationSettings.Set<MainViewModel, bool>(value, () => { OnPropertyChanged(); DeviceShells.Refresh(); }, nameof(ShowOnlyValrolorDevices)); }
        }

        #endregion

        #region Commands

        private static bool _removeDeviceShellCommandExecuting;
        
        public static DelegateCommand<DeviceShell> SelectDeviceShellCommand { get; private set; }

        public static DelegateCommand<DeviceShell> DeselectDeviceShellCommand { get; private set; }

        public static DelegateCommand<DeviceShell> RemoveDeviceShellCommand { get; private set; }

        public DelegateCommand ScrollLeftCommand { get; private set; }

        public DelegateCommand ScrollRightCommand { get; private set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Hides any item that is not a DeviceShell and, while ShowOnlyValrolorDevices is set,
        /// every non-Valrolor shell.
        /// </summary>
        private bool FilterDeviceShells(object obj)
        {
            var deviceShell = obj as DeviceShell;
            return deviceShell != null && (!ShowOnlyValrolorDevices || deviceShell.IsValrolorDevice());
        }

        /// <summary>
        /// Moves the last shell to the front. With A=0, B=1, C=2, C gets 0 - 1 = -1; subtracting
        /// the minimum of -1 then gives A=1, B=2, C=0, so the indices still start at 0.
        /// </summary>
        private void ScrollLeft()
        {
            lock (DeviceShellDetector.Current.DeviceShells.SyncRoot)
            {
                if (DeviceShellDetector.Current.DeviceShells.Any())
                {
                    var collection = DeviceShellDetector.Current.DeviceShells.OrderBy(x => x.SortIndex).ToList();
                    collection.Last().SortIndex = collection.First().SortIndex - 1;

                    var offset = collection.Min(x => x.SortIndex);
                    collection.ForEach(x => x.SortIndex -= offset);
                }
            }
        }

        /// <summary>
        /// Moves the first shell to the end. With A=0, B=1, C=2, A gets 2 + 1 = 3; subtracting the
        /// minimum of 1 then gives A=2, B=0, C=1.
        /// </summary>
        private void ScrollRight()
        {
            lock (DeviceShellDetector.Current.DeviceShells.SyncRoot)
            {
                if (DeviceShellDetector.Current.DeviceShells.Any())
                {
                    var collection = DeviceShellDetector.Current.DeviceShells.OrderBy(x => x.SortIndex).ToList();
                    collection.First().SortIndex = collection.Last().SortIndex + 1;

                    var offset = collection.Min(x => x.SortIndex);
                    collection.ForEach(x => x.SortIndex -= offset);
                }
            }
        }

        /// <summary>
        /// Called from the background thread started for auto-connect; Dispatcher.Invoke runs the
        /// check and the selection synchronously on the UI thread, where the main window and its
        /// MainViewModel are read.
        /// </summary>
        private static void CheckForAutoConnect(IDeviceShell firstValrolorDevice)
        {
            if (firstValrolorDevice == null)
            {
                return;
            }

            var autoConnectAction = new Action(() =>
            {
                // Selects only when auto-connect is on, the start screen is showing and the select
                // command's own conditions pass.
                if(App.CurrentApp.MainWindow?.DataContext is MainViewModel mainViewModel && mainViewModel.AutoConnect == true && mainViewModel.CurrentScreen == ApplicationScreen.StartScreen && SelectDeviceShellCommand.CanExecute(firstValrolorDevice))
                {
                    SelectDeviceShellCommand.Execute(firstValrolorDevice);
                }
            });

            App.CurrentApp.Dispatcher.Invoke(() => autoConnectAction());
        }

        #endregion
    }
}
