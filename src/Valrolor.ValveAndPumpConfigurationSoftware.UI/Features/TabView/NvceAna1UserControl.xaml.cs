/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to build the
 * XAML-defined content.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>Interaction logic for NvceAna1UserControl.xaml</summary>
    public partial class NvceAna1UserControl : UserControl
    {
        public NvceAna1UserControl()
        {
            InitializeComponent();
        }
    }
}
