/*
 * Code-behind whose constructor only calls InitializeComponent to build the visual tree from the
 * paired XAML; no other state or logic lives here.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Outputs {
    /// <summary>
    /// Interaction logic for OutputsContentUserControl.xaml
    /// </summary>
    public partial class OutputsContentUserControl : UserControl {
        #region Constructors

        public OutputsContentUserControl() {
            InitializeComponent();
        }
        #endregion
    }
}
