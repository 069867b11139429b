/*
 * Code-behind for the actual flow user control; the constructor only loads its XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    public partial class ActualFlowUserControl : UserControl
    {
        public ActualFlowUserControl()
        {
            InitializeComponent();
        }
    }
}
