/*
 * Code-behind for a WPF user control whose sole behaviour is loading its XAML-defined layout in
 * the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for PilotPositionControllerUserControl.xaml
    /// </summary>
    public partial class PilotPositionControllerUserControl : UserControl
    {
        public PilotPositionControllerUserControl()
        {
            InitializeComponent();
        }
    }
}
