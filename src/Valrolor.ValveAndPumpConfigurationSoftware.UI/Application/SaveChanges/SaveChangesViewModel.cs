/*
 * Supplies the data and commands for SaveChangesWindow: one SaveItem for each device shell whose
 * configuration changed and that is not Offline, exposed as a read-only collection. Save All
 * resets every item, then saves the items one after another on a background worker and waits on a
 * countdown until every save has reported back. The window is closed only if no item ended in
 * error. The static SaveDeviceCommand saves a single item on its own thread. saveDevice is the
 * shared write routine, and it reports through each item's StateMessage, IsErrorOccurred and an
 * optional done callback.
 */
using System;
using System.Windows;
using System.Threading;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.ComponentModel;

using Valrolor.Common;
using Valrolor.Windows;
using System.Linq;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.SaveChanges.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.SaveChanges
{
    public class SaveChangesViewModel : NotifyPropertyChangedItem
	{
        /// <summary>
        /// Pause used before and after each item's switch to the Saving state.
        /// </summary>
        private static int _waitInMs = 250;

        private ObservableCollection<SaveItem> _unsavedDevices;

		/// <summary>
		/// Created on first read of UnsavedDevices and cached, so every read returns the same
		/// wrapper.
		/// </summary>
		private ReadOnlyObservableCollection<SaveItem> _unsavedDevicesReference = null;

        static SaveChangesViewModel()
		{
            // Static, so one command is shared by all instances; each run starts a new thread, so
            // saves of several items can overlap.
            SaveDeviceCommand = new DelegateCommand<SaveItem>
            (
                (x) => x is not null,
                (x)=>
                  {
                      new Thread(()=>
                      {
                          x.StateMessage = new LocalizedString(() => Resources.SaveChangesOverlayWindow_PendingState);

                          Thread.Sleep(_waitInMs);

                          x.StateMessage = new LocalizedString(() => Resources.SaveChangesOverlayWindow_SavingState);

                          Thread.Sleep(_waitInMs);

                          saveDevice(x);
                      }).Start();
                  }
            );
		}

        public SaveChangesViewModel()
		{
            // Closes without setting IsCancelPressed.
            CloseWithoutSaveCommand = new DelegateCommand<SaveChangesWindow>
            (
	            (x) => x is not null,
	            (x) =>
	            {
                    x.Close();
	            }
            );

            CancelCommand = new DelegateCommand<SaveChangesWindow>
            (
                (x) => x is not null,
                (x) =>
                {
                    x.IsCancelPressed = true;
                    x.Close();
                }
            );

            SaveAllCommand = new DelegateCommand<SaveChangesWindow>
            (
                (x) => x is not null,
                (x) =>
                {
                    using (var worker = new BackgroundWorker())
                    {
                        worker.DoWork += delegate (object? s, DoWorkEventArgs a)
                        {
                            // Errors from an earlier attempt are cleared first, so the check on
                            // completion covers only this run.
                            foreach(var item in UnsavedDevices)
                            {
                                item.StateMessage = new LocalizedString(() => Resources.SaveChangesOverlayWindow_PendingState);
                                item.IsErrorOccurred = false;
                            }

                            // Sized to the item count, with each saveDevice call signalling once
                            // through done. With three devices the count starts at 3 and Wait
                            // returns after the third callback; with zero devices it is already
                            // set and returns at once.
                            var pending = new CountdownEvent(UnsavedDevices.Count);
                            foreach (var item in UnsavedDevices)
                            {
                                // With three devices, the paused half second per item puts about
                                // 1.5 s before the last write is issued.
                                Thread.Sleep(_waitInMs);

                                item.StateMessage = new LocalizedString(() => Resources.SaveChangesOverlayWindow_SavingState);

                                Thread.Sleep(_waitInMs);

                                saveDevice(item, () => pending.Signal());
                            }
                            pending.Wait();
                            pending.Dispose();
                        };

                        worker.RunWorkerCompleted += delegate (object? s, RunWorkerCompletedEventArgs a)
                        {
                            // Every write callback of this save has run by now, so the flags
                            // reflect this save only.
                            if (UnsavedDevices.All(y => !y.IsErrorOccurred))
                            {
                                // On any error the window stays open with the per-item error
                                // states visible.
                                x.Close();
                            }
                        };

                        worker.RunWorkerAsync();
                    }
                }
            );

            // The list is built once, so a device that changes later does not appear.
            _unsavedDevices = new ObservableCollection<SaveItem>
            (
                DeviceShellDetector.Current.DeviceShells.Where
                (
                   x => (x.DeviceModel?.ConfigurationChangeMonitor?.IsConfigurationChanged ?? false)
                        && x.DeviceConnectionType != DeviceConnectionType.Offline
                ).Select
                (
					x => new SaveItem(x)
                )
            );
		}

		public static DelegateCommand<SaveItem> SaveDeviceCommand { get; }

        public DelegateCommand<SaveChangesWindow> CloseWithoutSaveCommand { get; }

        public DelegateCommand<SaveChangesWindow> CancelCommand { get; }

        public DelegateCommand<SaveChangesWindow> SaveAllCommand { get; }

        public ReadOnlyObservableCollection<SaveItem> UnsavedDevices
		{
			get
			{
				return _unsavedDevicesReference ??=
					new ReadOnlyObservableCollection<SaveItem>(_unsavedDevices);
			}
		}

		/// <summary>
		/// Used by SaveDeviceCommand, which has no countdown to signal.
		/// </summary>
		private static void saveDevice(SaveItem saveItem)
		{
            saveDevice(saveItem, null);
        }

		/// <summary>
		/// Each failure branch here calls done itself, and on the write path done is called from
		/// the success or error callback.
		/// </summary>
		private static void saveDevice(SaveItem saveItem, Action? done)
		{
            if (saveItem?.Device?.DeviceModel is HydraulicDeviceModel hydraulicDevice)
            {
                if (hydraulicDevice.DeviceShell.DeviceParameterList.Find("stopar[0]") is IntegerDeviceParameter stopar)
                {
                    // The constant is the same one used for the write lock and for the encoded
                    // value written.
                    stopar.SetWriteLock(1702257011m);

                    hydraulicDevice.DeviceShell.Write(stopar, stopar.ToByteArray(1702257011L),
                        true, true, true, true, true,
                        null,
                        (x) =>
                        {
                            saveItem.StateMessage = new LocalizedString(() => Resources.SaveChangesOverlayWindow_CompleteState);
                            hydraulicDevice.ConfigurationChangeMonitor.MarkAsRevisionedState();
                            saveItem.IsErrorOccurred = false;
                            done?.Invoke();
                        },
                        (x) =>
                        {
                            saveItem.StateMessage = new LocalizedString(() => Resources.SaveChangesOverlayWindow_ErrorState);
                            saveItem.IsErrorOccurred = true;
                            done?.Invoke();
                        },
                        null, false, true
                    );
                }
                else
                {
                    // A hydraulic device without an integer "stopar[0]" parameter is reported with
                    // the same invalid-device-type state as a non-hydraulic one.
                    saveItem.StateMessage = new LocalizedString(() =>
                        Resources.SaveChangesOverlayWindow_InvalidDeviceTypeState);
                    saveItem.IsErrorOccurred = true;
                    done?.Invoke();
                }
            }
            else
            {
                saveItem.StateMessage = new LocalizedString(() =>
                    Resources.SaveChangesOverlayWindow_InvalidDeviceTypeState);
                saveItem.IsErrorOccurred = true;
                done?.Invoke();
            }
        }

        /// <summary>
        /// One row in the list; each setter raises a change notification on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public class SaveItem : NotifyPropertyChangedItem
        {
            private LocalizedString _stateMessage;

            private bool _isErrorOccurred = false;

            public SaveItem(IDeviceShell device)
            {
                Device = device;
                // Items start in the Unsaved state until a save touches them.
                StateMessage = new LocalizedString(() => Resources.SaveChangesOverlayWindow_UnsavedState);
            }

            public IDeviceShell Device { get; }

            public LocalizedString StateMessage
            {
                get
                {
                    return _stateMessage;
                }
                set
                {
                    _stateMessage = value;
                    OnPropertyChanged((Expression<Func<SaveItem, object>>)(x => x.StateMessage));
                }
            }

            public bool IsErrorOccurred
            {
                get
                {
                    return _isErrorOccurred;
                }
                set
                {
                    _isErrorOccurred = value;
                    OnPropertyChanged((Expression<Func<SaveItem, object>>)(x => x.IsErrorOccurred));
                }
            }
        }
    }
}
