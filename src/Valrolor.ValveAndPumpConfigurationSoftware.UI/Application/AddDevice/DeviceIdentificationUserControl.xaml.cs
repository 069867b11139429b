/*
 * Code-behind for the device identification panel; it loads its XAML and takes its data context
 * from its parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Interaction logic for DeviceIdentificationUserControl.xaml
    /// </summary>
    public partial class DeviceIdentificationUserControl : UserControl
    {
        public DeviceIdentificationUserControl()
        {
            // Loads the XAML layout; without this call the control shows nothing and named
            // elements stay null.
            InitializeComponent();
        }
    }
}
