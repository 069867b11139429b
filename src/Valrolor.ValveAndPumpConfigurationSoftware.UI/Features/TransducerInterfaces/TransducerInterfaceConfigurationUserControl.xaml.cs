/*
 * Code-behind for a WPF user control whose constructor only runs InitializeComponent to create the
 * layout declared in its markup.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for TransducerInterfaceConfigurationUserControl.xaml
    /// </summary>
    public partial class TransducerInterfaceConfigurationUserControl : System.Windows.Controls.UserControl
    {
        public TransducerInterfaceConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
