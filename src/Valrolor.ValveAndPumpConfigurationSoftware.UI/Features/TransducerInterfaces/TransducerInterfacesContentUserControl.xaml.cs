/*
 * Code-behind for a WPF user control: its constructor just calls InitializeComponent to build the
 * markup-defined content.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for TransducerInterfacesContentUserControl.xaml
    /// </summary>
    public partial class TransducerInterfacesContentUserControl : System.Windows.Controls.UserControl
    {
        public TransducerInterfacesContentUserControl()
        {
            InitializeComponent();
        }
    }
}
