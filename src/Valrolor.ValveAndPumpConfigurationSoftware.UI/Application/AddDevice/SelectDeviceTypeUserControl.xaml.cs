/*
 * Code-behind for the device type selection panel; it loads its XAML and takes its data context
 * from its parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Interaction logic for SelectDeviceTypeUserControl.xaml
    /// </summary>
    public partial class SelectDeviceTypeUserControl : UserControl
    {
        public SelectDeviceTypeUserControl()
        {
            InitializeComponent();
        }
    }
}
