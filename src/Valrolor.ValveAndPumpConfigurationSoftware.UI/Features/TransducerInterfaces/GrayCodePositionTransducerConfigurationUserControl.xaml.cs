/*
 * Code-behind for a WPF user control: its constructor only calls InitializeComponent, which
 * instantiates the elements declared in the companion markup file.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for GrayCodePositionTransducerConfigurationUserControl.xaml
    /// </summary>
    public partial class GrayCodePositionTransducerConfigurationUserControl : System.Windows.Controls.UserControl
    {
        public GrayCodePositionTransducerConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
