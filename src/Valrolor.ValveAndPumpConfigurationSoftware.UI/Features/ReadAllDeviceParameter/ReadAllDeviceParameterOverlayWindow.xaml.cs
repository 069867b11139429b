/*
 * Opens a dialog for the given device model that starts reading all parameters as soon as it loads
 * and refuses to close while the read runs.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.ReadAllDeviceParameter
{
    /// <summary>
    /// Provides UI for the read all device parameter feature.
    /// </summary>
    public partial class ReadAllDeviceParameterOverlayWindow : ValrolorWindow
    {
        public ReadAllDeviceParameterOverlayWindow(IDeviceModel deviceModel)
        {
            InitializeComponent();
            
            this.DataContext = ViewModel = new ReadAllDeviceParameterViewModel(deviceModel);

            Loaded += (s, a) => ViewModel.ExecuteCommand.Execute();

            Closing += (s, a) =>
            {
                // The view model clears IsExecuting in the read's completion callback, which is
                // what lets the window close afterwards.
                if (ViewModel.IsExecuting)
                    a.Cancel = true;
            };
        }

        public ReadAllDeviceParameterViewModel ViewModel { get; }
    }
}
