/*
 * Code-behind for the state machine content view; its constructor just builds the XAML-declared
 * element tree via InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine
{
    /// <summary>
    /// Interaction logic for StateMachineContentUserControl.xaml
    /// </summary>
    public partial class StateMachineContentUserControl : UserControl
    {
        public StateMachineContentUserControl()
        {
            this.InitializeComponent();
        }
    }
}
