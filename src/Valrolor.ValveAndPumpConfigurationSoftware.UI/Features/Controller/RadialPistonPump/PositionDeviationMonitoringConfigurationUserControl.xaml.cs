/*
 * Code-behind for a WPF user control; it holds no logic, and its constructor only calls
 * InitializeComponent to load the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for PositionDeviationMonitoringConfigurationUserControl.xaml
    /// </summary>
    public partial class PositionDeviationMonitoringConfigurationUserControl : UserControl
    {
        public PositionDeviationMonitoringConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
