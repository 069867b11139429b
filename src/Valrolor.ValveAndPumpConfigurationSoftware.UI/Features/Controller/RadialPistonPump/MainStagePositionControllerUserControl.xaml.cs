/*
 * Code-behind for a WPF user control; the constructor only calls InitializeComponent, and all
 * content comes from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for MainStagePositionControllerUserControl.xaml
    /// </summary>
    public partial class MainStagePositionControllerUserControl : UserControl
    {
        public MainStagePositionControllerUserControl()
        {
            InitializeComponent();
        }
    }
}
