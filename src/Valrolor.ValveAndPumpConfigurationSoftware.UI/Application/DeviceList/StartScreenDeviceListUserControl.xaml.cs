/*
 * Code-behind for the start screen's device list; the class adds nothing beyond a constructor that
 * calls InitializeComponent to load its XAML.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System.Windows.Automation.Peers;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList
{
    /// <summary>
    /// Interaction logic for StartScreenDeviceListUserControl.xaml
    /// </summary>
    public partial class StartScreenDeviceListUserControl : UserControl
    {
        #region Constructors

        public StartScreenDeviceListUserControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
