/*
 * Code-behind for the hold set point configuration view; its constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine
{
    /// <summary>
    /// Interaction logic for HoldSetPointsConfigurationUserControl.xaml
    /// </summary>
    public partial class HoldSetPointsConfigurationUserControl : UserControl
    {
        public HoldSetPointsConfigurationUserControl()
        {
            this.InitializeComponent();
        }
    }
}
