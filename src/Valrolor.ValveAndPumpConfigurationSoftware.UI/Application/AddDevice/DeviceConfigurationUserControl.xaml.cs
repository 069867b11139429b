/*
 * Code-behind for the device configuration panel; it loads its XAML and takes its data context
 * from its parent.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using telrotia.DataStorage;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Interaction logic for DeviceConfigurationUserControl.xaml
    /// </summary>
    public partial class DeviceConfigurationUserControl : UserControl
    {
        public DeviceConfigurationUserControl()
        {
            // Loads the XAML layout; without this call the control shows nothing and named
            // elements stay null.
            InitializeComponent();
        }
    }
}
