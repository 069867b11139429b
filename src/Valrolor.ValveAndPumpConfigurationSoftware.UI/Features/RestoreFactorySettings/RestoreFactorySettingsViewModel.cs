using System.Windows;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.RestoreFactorySettings
{
    /// <summary>
    /// View model for the restore factory settings feature.
    /// </summary>
    public class RestoreFactorySettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Runs once per type, so every view binding the static command shares the same instance.
        /// </summary>
        static RestoreFactorySettingsViewModel()
        {
            // Can-execute needs a non-null shell whose device model is connected; the dialog then
            // opens modally over the main window.
            ShowRestoreFactorySettingsOverlayWindowCommand = new DelegateCommand<DeviceShell>(
                x => x != null && x.DeviceModel != null && x.DeviceModel.State == DeviceModelState.Initialized,
                x => ViewModelBase.ShowDialogWindow(
                    new RestoreFactorySettingsOverlayWindow(x.DeviceModel),
                    App.CurrentApp.MainWindow));
        }

        /// <summary>
        /// Gets the show restore factory settings overlay window delegate command.
        /// </summary>
        public static DelegateCommand<DeviceShell> ShowRestoreFactorySettingsOverlayWindowCommand { get; private set; }
    }
}
