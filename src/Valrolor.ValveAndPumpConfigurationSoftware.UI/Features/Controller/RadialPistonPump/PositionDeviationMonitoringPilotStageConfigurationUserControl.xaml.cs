/*
 * Code-behind for a WPF user control that adds nothing beyond its XAML; the constructor just calls
 * InitializeComponent to build it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for PositionDeviationMonitoringPilotStageConfigurationUserControl.xaml
    /// </summary>
    public partial class PositionDeviationMonitoringPilotStageConfigurationUserControl : UserControl
    {
        public PositionDeviationMonitoringPilotStageConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
