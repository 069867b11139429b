/*
 * Code-behind for a WPF user control; its constructor just calls InitializeComponent to build the
 * XAML layout.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for DifferentiatorUserControl.xaml
    /// </summary>
    public partial class DifferentiatorUserControl : UserControl
    {
        public DifferentiatorUserControl()
        {
            InitializeComponent();
        }
    }
}
