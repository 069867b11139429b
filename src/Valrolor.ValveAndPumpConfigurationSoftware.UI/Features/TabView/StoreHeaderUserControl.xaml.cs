/*
 * Code-behind for the WPF user control that shows the store-header view; its constructor only
 * calls InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>Interaction logic for StoreHeaderUserControl.xaml</summary>
    public partial class StoreHeaderUserControl : UserControl
    {
        public StoreHeaderUserControl()
        {
            InitializeComponent();
        }
    }
}
