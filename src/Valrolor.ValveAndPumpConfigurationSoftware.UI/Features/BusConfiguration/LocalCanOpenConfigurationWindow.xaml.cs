using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.BusConfiguration
{
    /// <summary>
    /// Local CANopen configuration of the selected device: its receive PDOs (the device's inputs) and its
    /// transmit PDOs (the device's outputs).
    /// </summary>
    public partial class LocalCanOpenConfigurationWindow : ValrolorWindow
    {
        /// <param name="page">Page shown first: 1 receive PDOs (inputs), 2 transmit PDOs (outputs).</param>
        public LocalCanOpenConfigurationWindow(MainViewModel mainViewModel, int page)
        {
            InitializeComponent();
            DataContext = mainViewModel.SelectedDeviceShell?.DeviceModel;
            TabControl.SelectedIndex = page - 1;
        }
    }
}
