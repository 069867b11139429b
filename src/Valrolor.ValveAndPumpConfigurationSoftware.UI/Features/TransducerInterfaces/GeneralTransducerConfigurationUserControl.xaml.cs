/*
 * Code-behind for a WPF user control whose only logic is the constructor calling
 * InitializeComponent to build its markup-defined visual tree.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for GeneralTransducerConfigurationUserControl.xaml
    /// </summary>
    public partial class GeneralTransducerConfigurationUserControl : System.Windows.Controls.UserControl
    {
        public GeneralTransducerConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
