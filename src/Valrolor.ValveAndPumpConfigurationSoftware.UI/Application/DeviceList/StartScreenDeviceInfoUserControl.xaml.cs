/*
 * Code-behind for the start screen's device info control, which only builds its XAML content
 * through InitializeComponent.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.DeviceList
{
    /// <summary>
    /// Interaction logic for StartScreenDeviceInfoUserControl.xaml
    /// </summary>
    public partial class StartScreenDeviceInfoUserControl : UserControl
    {
        #region Constructors

        public StartScreenDeviceInfoUserControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
