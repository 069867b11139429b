/*
 * Code-behind for the PDO configuration help overlay window, which only loads its XAML.
 */
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    public partial class PdoConfigurationHelpOverlayWindow : ValrolorWindow
    {
        public PdoConfigurationHelpOverlayWindow()
        {
            InitializeComponent();
        }
    }
}
