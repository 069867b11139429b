/*
 * Code-behind for a WPF user control with no logic beyond building its XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for IntegratorUserControl.xaml
    /// </summary>
    public partial class IntegratorUserControl : UserControl
    {
        public IntegratorUserControl()
        {
            InitializeComponent();
        }
    }
}
