/*
 * Code-behind for a WPF user control that only builds its XAML layout through InitializeComponent
 * in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for MasterPumpUserControl.xaml
    /// </summary>
    public partial class MasterPumpUserControl : UserControl
    {
        public MasterPumpUserControl()
        {
            InitializeComponent();
        }
    }
}
