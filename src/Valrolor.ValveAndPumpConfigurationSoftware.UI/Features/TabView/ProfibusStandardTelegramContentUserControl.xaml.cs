/*
 * Code-behind for a WPF user control: the constructor just calls InitializeComponent, so all
 * layout and bindings come from the matching XAML.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>Interaction logic for ProfibusStandardTelegramContentUserControl.xaml</summary>
    public partial class ProfibusStandardTelegramContentUserControl : UserControl
    {
        public ProfibusStandardTelegramContentUserControl()
        {
            InitializeComponent();
        }
    }
}
