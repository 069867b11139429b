using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StoreParameters
{
    /// <summary>
    /// This class provides all bindable commands for the <see cref="StoreParametersOverlayWindow"/>.
    /// </summary>
    public class StoreParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// The command is built once here and shared; the device shell to act on comes in as the
        /// command parameter.
        /// </summary>
        static StoreParametersViewModel()
        {
            // Enabled only for a connected hydraulic device; a null shell, another model type or
            // any other state keeps the command disabled.
            ShowStoreParametersOverlayWindowCommand = new DelegateCommand<DeviceShell>(x => x != null && x.DeviceModel is HydraulicDeviceModel && x.DeviceModel.State == DeviceModelState.Initialized,
                                         x =>
                                         {
                                             // The overlay opens as a dialog owned by the
                                             // application's main window.
                                             ShowDialogWindow(new StoreParametersOverlayWindow(x.DeviceModel as IHydraulicDeviceModel), App.CurrentApp.MainWindow);
                                         });
        }

        /// <summary>
        /// Gets the <see cref="DelegateCommand{T}"/> which is used to show the <see cref="StoreParametersOverlayWindow"/>.
        /// </summary>
        public static DelegateCommand<DeviceShell> ShowStoreParametersOverlayWindowCommand { get; private set; }
    }
}
