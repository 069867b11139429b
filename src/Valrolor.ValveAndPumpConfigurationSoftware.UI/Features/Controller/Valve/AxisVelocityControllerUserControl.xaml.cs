/*
 * Code-behind for the axis velocity controller user control; the constructor only loads its XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    public partial class AxisVelocityControllerUserControl : UserControl
    {
        public AxisVelocityControllerUserControl()
        {
            InitializeComponent();
        }
    }
}
