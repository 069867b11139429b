/*
 * Shows an overlay window bound to a WriteAllDeviceParameterViewModel for one device. Once the
 * window is loaded, it runs the view model's ExecuteCommand with no argument, and it cancels any
 * close attempt while IsExecuting is true.
 */
using System.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.WriteAllDeviceParameter
{
    /// <summary>
    /// Interaction logic for WriteAllDeviceParameterOverlayWindow.xaml
    /// </summary>
    public partial class WriteAllDeviceParameterOverlayWindow : ValrolorWindow
    {
        public WriteAllDeviceParameterOverlayWindow(IDeviceModel deviceModel)
        {
            InitializeComponent();

            DataContext = ViewModel = new WriteAllDeviceParameterViewModel(deviceModel);

            Loaded += (s, a) => ViewModel.ExecuteCommand.Execute(null);
            Closing += (s, a) =>
            {
                if (ViewModel.IsExecuting)
                {
                    a.Cancel = true;
                }
            };
        }

        public WriteAllDeviceParameterViewModel ViewModel { get; }
    }
}
