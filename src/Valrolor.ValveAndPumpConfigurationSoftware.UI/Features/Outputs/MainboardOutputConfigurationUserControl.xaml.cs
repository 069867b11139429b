/*
 * Code-behind of a WPF user control; its constructor only builds the content defined in the paired
 * XAML.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Outputs {
    public partial class MainboardOutputConfigurationUserControl : UserControl {
        #region Constructors

        public MainboardOutputConfigurationUserControl() {
            InitializeComponent();
        }
        #endregion
    }
}
