/*
 * Code-behind for a WPF user control: the constructor only runs InitializeComponent, which creates
 * the elements and bindings declared in its markup.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for AnalogPositionTransducerConfigurationUserControl.xaml
    /// </summary>
    public partial class AnalogPositionTransducerConfigurationUserControl : System.Windows.Controls.UserControl
    {
        public AnalogPositionTransducerConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
