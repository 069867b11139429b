/*
 * Code-behind that only loads the device model icon control's XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList
{
    /// <summary>
    /// Interaction logic for DeviceModelIconUserControl.xaml
    /// </summary>
    public partial class DeviceModelIconUserControl : UserControl
    {
        #region Constructors

        public DeviceModelIconUserControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
