/*
 * Code-behind for a WPF user control: the constructor only calls InitializeComponent, which loads
 * the elements declared in its companion markup.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for SsiBinaryPositionTransducerConfigurationUserControl.xaml
    /// </summary>
    public partial class SsiBinaryPositionTransducerConfigurationUserControl : System.Windows.Controls.UserControl
    {
        public SsiBinaryPositionTransducerConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
