/*
 * Code-behind for the configuration window, which loads its layout from XAML.
 */
using System.Windows;
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    public partial class ConfigurationWindow
    {
        public ConfigurationWindow()
        {
            InitializeComponent();
        }
    }
}
