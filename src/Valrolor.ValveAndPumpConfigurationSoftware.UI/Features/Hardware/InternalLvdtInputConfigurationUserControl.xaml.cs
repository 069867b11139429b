/*
 * Code-behind for the internal LVDT input configuration control, whose content is defined in XAML.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Hardware
{
    public partial class InternalLvdtInputConfigurationUserControl
    {
        public InternalLvdtInputConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
