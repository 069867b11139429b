/*
 * Code-behind for a WPF user control whose constructor only loads the XAML-defined layout; it adds
 * no logic of its own.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for DifferencePressureConfigurationUserControl.xaml
    /// </summary>
    public partial class DifferencePressureConfigurationUserControl : UserControl
    {
        public DifferencePressureConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
