/*
 * Code-behind for a WPF user control: the constructor only calls InitializeComponent, which builds
 * the control's visual tree from its companion markup.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for AnalogDirect16TransducerConfigurationUserControl.xaml
    /// </summary>
    public partial class AnalogDirect16TransducerConfigurationUserControl : System.Windows.Controls.UserControl
    {
        public AnalogDirect16TransducerConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
