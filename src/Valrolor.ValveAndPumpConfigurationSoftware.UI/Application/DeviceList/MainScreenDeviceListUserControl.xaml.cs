/*
 * Code-behind for the device list on the main screen; its constructor only calls
 * InitializeComponent to build the control from its XAML.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System.Windows.Automation.Peers;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList;
using System.Windows.Controls.Primitives;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList
{
    public partial class MainScreenDeviceListUserControl : UserControl
    {
        public MainScreenDeviceListUserControl()
        {
            this.InitializeComponent();
        }
    }
}
