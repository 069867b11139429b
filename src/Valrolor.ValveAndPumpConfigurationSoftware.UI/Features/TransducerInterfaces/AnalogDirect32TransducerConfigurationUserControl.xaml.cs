/*
 * Code-behind for a WPF user control whose constructor does nothing beyond InitializeComponent,
 * which loads the layout declared in its companion markup.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces
{
    /// <summary>
    /// Interaction logic for AnalogDirect32TransducerConfigurationUserControl.xaml
    /// </summary>
    public partial class AnalogDirect32TransducerConfigurationUserControl : System.Windows.Controls.UserControl
    {
        public AnalogDirect32TransducerConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
