/*
 * Code-behind for the Powerlink PDO data user control; it contains no logic beyond the constructor
 * loading the XAML content through InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    /// <summary>
    /// Interaction logic for PowerlinkProcessDataObjectDataUserControl.xaml
    /// </summary>
    public partial class PowerlinkProcessDataObjectDataUserControl : UserControl
    {
        public PowerlinkProcessDataObjectDataUserControl()
        {
            InitializeComponent();
        }
    }
}
