/*
 * Code-behind for a WPF user control whose constructor just calls InitializeComponent, building
 * the visual tree described by its companion markup.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for IncrementalPositionTransducerConfigurationUserControl.xaml
    /// </summary>
    public partial class IncrementalPositionTransducerConfigurationUserControl : System.Windows.Controls.UserControl
    {
        public IncrementalPositionTransducerConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
