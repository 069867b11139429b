using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions;
using Valrolor.Windows;
using System;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    /// <summary>
    /// View-model for fault reactions
    /// </summary>
    public class FaultReactionsViewModel : ViewModelBase
    {
        /// <summary>
        /// The command is static, so all view-model instances and bindings share one instance. The
        /// fault reactions to reset arrive as the command parameter.
        /// </summary>
        static FaultReactionsViewModel()
        {
            // CanExecute is false for a null parameter, so Reset is only reached with a non-null
            // object.
            ClearFaultReactionsCommand = new DelegateCommand<Devices.Features.FaultReactions.FaultReactions>(
                p => p != null,
                p =>
                {
                    p.Reset();
                });
        }

        /// <summary>
        /// Constructor; takes in a device model
        /// </summary>
        /// <param name="deviceModel"></param>
        public FaultReactionsViewModel(IHydraulicDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;

            // With no device model nothing is subscribed, and every Show property stays false
            // because the null-conditional comparisons yield false.
            if (DeviceModel == null)
            {
                return;
            }

            // some properties depend on the current user level
            if (DeviceModel.AccessLevelMonitor != null)
            {
                // Each gated property is true when the generation matches and either the device's
                // access level or the main window's user level reaches the threshold. Without a
                // monitor the device side is false, because a lifted comparison against null is
                // false.
                DeviceModel.AccessLevelMonitor.PropertyChanged += (s, a) =>
                {
                    // nameof yields only the last identifier, so this compares against
                    // "CurrentAccessLevel".
                    if (a.PropertyName == nameof(IDeviceModel.AccessLevelMonitor.CurrentAccessLevel))
                    {
                        // Only the six level-gated properties are raised here. Generation-only
                        // ones such as ShowNvceColumns are not refreshed on a level change.
                        OnPropertyChanged(nameof(ShowNvceOrX15ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceOrX15ColumnsMinLevel3));
                        OnPropertyChanged(nameof(ShowNvceOrX15OrDcv4ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceOrX15OrDcv4ColumnsMinLevel3));
                        OnPropertyChanged(nameof(ShowDcv4ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceColumnsMinLevel4));
                    }
                };
            }
            else
            {
                // The monitor may be assigned after construction. Wait for that assignment, then
                // hook its level changes.
                DeviceModel.PropertyChanged += (s1, a1) =>
                {
                    if (a1.PropertyName == nameof(IDeviceModel.AccessLevelMonitor))
                    {
                        DeviceModel.AccessLevelMonitor.PropertyChanged += (s2, a2) =>
                        {
                            if (a2.PropertyName == nameof(IDeviceModel.AccessLevelMonitor.CurrentAccessLevel))
                            {
                                OnPropertyChanged(nameof(ShowNvceOrX15ColumnsMinLevel2));
                                OnPropertyChanged(nameof(ShowNvceOrX15ColumnsMinLevel3));
                                OnPropertyChanged(nameof(ShowNvceOrX15OrDcv4ColumnsMinLevel2));
                                OnPropertyChanged(nameof(ShowNvceOrX15OrDcv4ColumnsMinLevel3));
                                OnPropertyChanged(nameof(ShowDcv4ColumnsMinLevel2));
                                OnPropertyChanged(nameof(ShowNvceColumnsMinLevel4));
                            }
                        };

                        // The new monitor may already hold a level, so the six gated properties
                        // are refreshed at once rather than waiting for its next level change.
                        OnPropertyChanged(nameof(ShowNvceOrX15ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceOrX15ColumnsMinLevel3));
                        OnPropertyChanged(nameof(ShowNvceOrX15OrDcv4ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceOrX15OrDcv4ColumnsMinLevel3));
                        OnPropertyChanged(nameof(ShowDcv4ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceColumnsMinLevel4));
                    }
                };
            }



            // The main view-model is looked up once. If the main window or its DataContext is not
            // set yet, its user level changes are never heard.
            if (MainViewModel != null)
            {
                MainViewModel.PropertyChanged += (s, a) =>
                {
                    // The main window's user level is a second source for the same six gated
                    // properties.
                    if (a.PropertyName == nameof(MainViewModel.UserLevel))
                    {
                        OnPropertyChanged(nameof(ShowNvceOrX15ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceOrX15ColumnsMinLevel3));
                        OnPropertyChanged(nameof(ShowNvceOrX15OrDcv4ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceOrX15OrDcv4ColumnsMinLevel3));
                        OnPropertyChanged(nameof(ShowDcv4ColumnsMinLevel2));
                        OnPropertyChanged(nameof(ShowNvceColumnsMinLevel4));
                    }
                };
            }
        }

        /// <summary>
        /// Command to clear fault reactions
        /// </summary>
        public static DelegateCommand<Devices.Features.FaultReactions.FaultReactions> ClearFaultReactionsCommand { get; private set; }

        /// <summary>
        /// The device model reference
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// Get the main view-model that the active DeviceViewModel's parent is.
        /// </summary>
        private MainViewModel MainViewModel
        {
            get
            {
                // This is resolved on every access. It is null when there is no current app or
                // main window, or the DataContext is not a MainViewModel.
                var mainWindow = App.CurrentApp?.MainWindow;
                return mainWindow?.DataContext as MainViewModel;
            }
        }

        /// <summary>
        /// If true, show multi DIV speeds data columns
        /// </summary>
        public bool ShowDivColumns => DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div;

        /// <summary>
        /// If true, show all NVCE data columns
        /// </summary>
        public bool ShowNvceColumns => DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce;

        /// <summary>
        /// If true, show NVCE/X15 data columns
        /// </summary>
        public bool ShowNvceOrX15Columns => (DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce) ||
                                            (DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15);

        /// <summary>
        /// If true, show NVCE/X15 or DCV4 data columns
        /// </summary>
        public bool ShowNvceOrX15OrDcv4Columns => (DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce) ||
                                                  (DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15) ||
                                                  (DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4);

        /// <summary>
        /// If true, show DIV or DCV4 data columns
        /// </summary>
        public bool ShowDivOrDcv4Columns => (DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div) ||
                                            (DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4);

        /// <summary>
        /// If true, show all DCV4 data columns
        /// </summary>
        public bool ShowDcv4Columns => DeviceModel?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4;

        /// <summary>
        /// If true, show all NVCE/X15 data columns and current user is at least a 'valrolor' level user
        /// </summary>
        public bool ShowNvceOrX15ColumnsMinLevel2 => ShowNvceOrX15Columns &&
                                                     (((DeviceModel)?.AccessLevelMonitor?.CurrentAccessLevel >= AccessLevel.Level2) ||
                                                      (MainViewModel?.IsMinInUserLevelValrolor == true));

        /// <summary>
        /// If true, show all NVCE/X15 or DCV4 data columns and current user is at least a 'valrolor' level user
        /// </summary>
        public bool ShowNvceOrX15OrDcv4ColumnsMinLevel2 => ShowNvceOrX15OrDcv4Columns &&
                                                           (((DeviceModel)?.AccessLevelMonitor?.CurrentAccessLevel >= AccessLevel.Level2) ||
                                                            (MainViewModel?.IsMinInUserLevelValrolor == true));

        /// <summary>
        /// If true, show all DCV4 data columns and current user is at least a 'valrolor' level user
        /// </summary>
        public bool ShowDcv4ColumnsMinLevel2 => ShowDcv4Columns &&
                                                (((DeviceModel)?.AccessLevelMonitor?.CurrentAccessLevel >= AccessLevel.Level2) ||
                                                 (MainViewModel?.IsMinInUserLevelValrolor == true));

        /// <summary>
        /// If true, show all NVCE/X15 data columns and current user is at least a 'teststand' level user
        /// </summary>
        public bool ShowNvceOrX15ColumnsMinLevel3 => ShowNvceOrX15Columns &&
                                                     (((DeviceModel)?.AccessLevelMonitor?.CurrentAccessLevel >= AccessLevel.Level3) ||
                                                      (MainViewModel?.IsMinInUserLevelTeststand == true));

        /// <summary>
        /// If true, show all NVCE/X15 or DCV4 data columns and current user is at least a 'teststand' level user
        /// </summary>
        public bool ShowNvceOrX15OrDcv4ColumnsMinLevel3 => ShowNvceOrX15OrDcv4Columns &&
                                                           (((DeviceModel)?.AccessLevelMonitor?.CurrentAccessLevel >= AccessLevel.Level3) ||
                                                            (MainViewModel?.IsMinInUserLevelTeststand == true));

        /// <summary>
        /// If true, show all NVCE data columns and current user is at least a 'firmware developer' level user
        /// </summary>
        public bool ShowNvceColumnsMinLevel4 => ShowNvceColumns &&
                                                (((DeviceModel)?.AccessLevelMonitor?.CurrentAccessLevel >= AccessLevel.Level4) ||
                                                 (MainViewModel?.IsMinInUserLevelFwDeveloper == true));
    }

    /// <summary>
    /// Value converter for converting a device model to a view-model
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(HydraulicDeviceModel), typeof(FaultReactionsViewModel))]
    public class FaultReactionsViewModelConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Each conversion builds a new view-model with its own event subscriptions. A value that
        /// is not an IHydraulicDeviceModel yields one with a null device model.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new FaultReactionsViewModel(value as IHydraulicDeviceModel);
        }

        /// <summary>
        /// Conversion is one-way; a binding that writes back gets NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
