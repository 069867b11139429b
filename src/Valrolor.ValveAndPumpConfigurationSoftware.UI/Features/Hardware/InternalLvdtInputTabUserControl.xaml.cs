/*
 * Code-behind for the internal LVDT input tab, whose content is defined in XAML.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Hardware
{
    public partial class InternalLvdtInputTabUserControl
    {
        public InternalLvdtInputTabUserControl()
        {
            InitializeComponent();
        }
    }
}
