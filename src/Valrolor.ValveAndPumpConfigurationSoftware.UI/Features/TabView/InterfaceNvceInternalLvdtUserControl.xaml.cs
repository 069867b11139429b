/*
 * Code-behind for a WPF user control: its only job is to build the control from its XAML by
 * calling InitializeComponent when constructed.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>Interaction logic for InterfaceNvceInternalLvdtUserControl.xaml</summary>
    public partial class InterfaceNvceInternalLvdtUserControl : UserControl
    {
        public InterfaceNvceInternalLvdtUserControl()
        {
            InitializeComponent();
        }
    }
}
