/*
 * Shows a prompt listing devices whose configuration has changed and lets the user leave without
 * saving, cancel, or save everything. Save All builds one item per changed device shell: connected
 * devices are written on a background worker through storeParameters, while disconnected ones wait
 * for their export button. The window closes once every item reports IsComplete, which is checked
 * when the worker finishes and again whenever an export dialog closes. _isButtonPressed is shared
 * by all button handlers and the Closing handler, so a close that no button triggered counts as
 * cancel.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Common;
using System.Linq;
using System.Threading;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Export;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.SaveChanges.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.SaveChanges
{
    public partial class SaveChangesOverlayWindow : ValrolorWindow
    {
        /// <summary>
        /// Defaults to false; callers read it after the window closes to tell a cancel apart from a
        /// no-save or finished save.
        /// </summary>
        public static readonly DependencyProperty IsCancelPressedProperty =
            DependencyProperty.Register("IsCancelPressed", typeof(bool),
            typeof(SaveChangesOverlayWindow), new UIPropertyMetadata(false));

        /// <summary>
        /// Set to true when Save All starts; nothing in this class sets it back.
        /// </summary>
        public static readonly DependencyProperty IsSaveInProgressProperty =
            DependencyProperty.Register("IsSaveInProgress", typeof(bool),
            typeof(SaveChangesOverlayWindow), new PropertyMetadata(false));

        /// <summary>
        /// Null until Save All is pressed, which replaces it with a freshly built list.
        /// </summary>
        public static readonly DependencyProperty SaveChangesItemsProperty =
            DependencyProperty.Register("SaveChangesItems", typeof(IList<SaveChangesItem>),
            typeof(SaveChangesOverlayWindow), new PropertyMetadata(null));

        /// <summary>
        /// Set by every button handler before it calls Close, so the Closing handler leaves
        /// IsCancelPressed alone for those closes.
        /// </summary>
        private bool _isButtonPressed = false;

        public bool IsCancelPressed
        {
            get { return (bool)GetValue(IsCancelPressedProperty); }
            set { SetValue(IsCancelPressedProperty, value); }
        }

        public bool IsSaveInProgress
        {
            get { return (bool)GetValue(IsSaveInProgressProperty); }
            set { SetValue(IsSaveInProgressProperty, value); }
        }

        public IList<SaveChangesItem> SaveChangesItems
        {
            get { return (IList<SaveChangesItem>)GetValue(SaveChangesItemsProperty); }
            set { SetValue(SaveChangesItemsProperty, value); }
        }

        public SaveChangesOverlayWindow()
		{
			InitializeComponent();

            // Closing through this button leaves IsCancelPressed false.
            NoSaveButton.Click += delegate (object? sender, RoutedEventArgs args)
            {
                _isButtonPressed = true;
                Close();
            };

            CancelButton.Click += delegate (object? sender, RoutedEventArgs args)
            {
                _isButtonPressed = true;
                IsCancelPressed = true;
                Close();
            };

            SaveAllButton.Click += delegate (object? sender, RoutedEventArgs args)
            {
                _isButtonPressed = true;

                SaveChangesItems = new List<SaveChangesItem>();

                // Collapsing the button keeps Save All from being started a second time while the
                // list is being processed.
                SaveAllButton.Visibility = Visibility.Collapsed;

                // A null device model or change monitor counts as unchanged, so that shell gets no
                // item.
                foreach (var item in DeviceShellDetector.Current.DeviceShells)
                {
                    if (item.DeviceModel?.ConfigurationChangeMonitor?.IsConfigurationChanged ?? false)
                    {
                        // Every connection type other than NotConnected is saved over the bus, and
                        // NotConnected devices get an item that waits for ExportButton_Click.
                        if (item.DeviceConnectionType != DeviceConnectionType.NotConnected)
                        {
                            SaveChangesItems.Add(new ConnectedSaveChangesItem(
                                item.DeviceModel!
                            ));
                        }
                        else
                        {
                            SaveChangesItems.Add(new DisconnectedSaveChangesItem(
                                item.DeviceModel!
                            ));
                        }
                    }
                }

                // If no device has changes, the window closes here.
                if (SaveChangesItems.Count == 0)
                {
                    Close();
                }

                IsSaveInProgress = true;

                using (var worker = new BackgroundWorker())
                {
                    // Runs on a pool thread with the list passed to RunWorkerAsync; only connected
                    // items are written, and disconnected ones are left for the export path.
                    worker.DoWork += delegate (object? s, DoWorkEventArgs a)
                    {
                        var saveChangesItems = a.Argument as IList<SaveChangesItem>;
                        if (saveChangesItems != null)
                        {
                            foreach (var saveChangesItem in saveChangesItems)
                            {
                                if (saveChangesItem is ConnectedSaveChangesItem)
                                {
                                    // The two 250 ms pauses around the switch to the Saving state
                                    // delay each write by half a second.
                                    Thread.Sleep(250);

                                    saveChangesItem.State = new LocalizedString(
                                        () => Resources.SaveChangesOverlayWindow_SavingState);

                                    Thread.Sleep(250);

                                    storeParameters(saveChangesItem);
                                }
                            }

                            // A final 500 ms pause comes before RunWorkerCompleted runs.
                            Thread.Sleep(500);
                        }
                    };

                    // The window closes only if every item is complete; any disconnected item that
                    // has not been exported yet keeps it open.
                    worker.RunWorkerCompleted += delegate (object? s, RunWorkerCompletedEventArgs a)
                    {
                        if (SaveChangesItems.Count
                          == SaveChangesItems.Count(x => x.IsComplete))
                        {
                            Close();
                        }
                    };

                    worker.RunWorkerAsync(SaveChangesItems);
                }
            };

            Closing += delegate (object? sender, CancelEventArgs args)
            {
                if (!_isButtonPressed)
                {
                    IsCancelPressed = true;
                }
            };
        }

        /// <summary>
        /// Looks up the "stopar[0]" integer parameter on the hydraulic device and writes a fixed
        /// value to it. The success callback marks the item complete and the device revisioned, and
        /// the error callback records the abort code. Non-hydraulic devices get the
        /// invalid-device-type state, and if the parameter is missing the item's state is left
        /// unchanged.
        /// </summary>
        private void storeParameters(SaveChangesItem saveChangesItem)
        {
            if (saveChangesItem.Device is HydraulicDeviceModel hydraulicDevice)
            {
                if (hydraulicDevice.DeviceShell.DeviceParameterList.Find("stopar[0]") is IntegerDeviceParameter stopar)
                {
                    // The same constant is passed to SetWriteLock and is encoded by ToByteArray as
                    // the value written.
                    stopar.SetWriteLock(1702257011m);

                    hydraulicDevice.DeviceShell.Write(stopar, stopar.ToByteArray(1702257011L),
                        true, true, true, true, true,
                        null,
                        (DeviceParameter x) =>
                        {
                            saveChangesItem.State = new LocalizedString(() => Resources.SaveChangesOverlayWindow_CompleteState);
                            hydraulicDevice.ConfigurationChangeMonitor.MarkAsRevisionedState();
                            saveChangesItem.IsComplete = true;
                        },
                        (DeviceParameter x) =>
                        {
                            saveChangesItem.State = new LocalizedString(() => Resources.SaveChangesOverlayWindow_ErrorState);
                            // Produces "code (hex)" from the last download's abort code, and falls
                            // back to "? ()" when there is no transmission or abort code.
                            saveChangesItem.ErrorMessage = string.Format("{0} ({1})",
                                stopar.LastDownloadTransmission?.AbortCode?.ToString() ?? "?",
                                stopar.LastDownloadTransmission?.AbortCode?.AsHexString() ?? "");
                        },
                        null, false, true
                    );
                }
            }
            else
            {
                saveChangesItem.State = new LocalizedString(() =>
                        Resources.SaveChangesOverlayWindow_InvalidDeviceTypeState);
            }
        }

        /// <summary>
        /// The clicked button's DataContext is the row's item, so only disconnected rows act; the
        /// handler selects that device shell in the main view model and opens the export dialog for
        /// it.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs args)
        {
            if (sender is FrameworkElement fe)
            {
                var disconnectedSaveChangesItem = (fe.DataContext as DisconnectedSaveChangesItem);
                if (disconnectedSaveChangesItem != null)
                {
                    (DataContext as MainViewModel)!.SelectedDeviceShell = disconnectedSaveChangesItem.Device.DeviceShell;

                    var exportWindow = new ExportOverlayWindow(disconnectedSaveChangesItem.Device as HydraulicDeviceModel)
                    {
                        Owner = App.CurrentApp.MainWindow
                    };

                    (App.CurrentApp.MainWindow as UserInterfaceToolkit.WPF.ValrolorWindow)!.ShowDialogWindow(exportWindow, null);

                    // Each closed export dialog triggers the same all-complete check as the save
                    // worker.
                    exportWindow.Closed += (s, a) =>
                    {
                        if (SaveChangesItems.Count == SaveChangesItems.Count(x => x.IsComplete))
                        {
                            Close();
                        }
                    };

                    // The item counts as complete and the device as revisioned however the export
                    // dialog ended.
                    disconnectedSaveChangesItem.Device.ConfigurationChangeMonitor.MarkAsRevisionedState();
                    disconnectedSaveChangesItem.IsComplete = true;
                }
            }
        }
    }
}
