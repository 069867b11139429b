/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump
{
    /// <summary>
    /// Interaction logic for PositionFeedbackUserControl.xaml
    /// </summary>
    public partial class PositionFeedbackUserControl : UserControl
    {
        public PositionFeedbackUserControl()
        {
            InitializeComponent();
        }
    }
}
