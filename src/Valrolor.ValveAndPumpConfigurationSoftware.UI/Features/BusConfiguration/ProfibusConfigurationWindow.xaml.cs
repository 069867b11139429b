using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.BusConfiguration
{
    /// <summary>
    /// Profibus configuration of the selected device. Profibus has no PDOs: its inputs and outputs
    /// are both set by the standard telegram, so every page shows that one view.
    /// </summary>
    public partial class ProfibusConfigurationWindow : ValrolorWindow
    {
        /// <param name="page">Unused: the standard telegram is the only page.</param>
        public ProfibusConfigurationWindow(MainViewModel mainViewModel, int page)
        {
            InitializeComponent();
            DataContext = mainViewModel.SelectedDeviceShell?.DeviceModel;
        }
    }
}
