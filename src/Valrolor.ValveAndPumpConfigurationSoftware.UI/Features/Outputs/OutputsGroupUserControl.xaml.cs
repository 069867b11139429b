/*
 * The constructor only builds the visual tree from the paired XAML through InitializeComponent;
 * the control keeps no fields and handles no events here.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Outputs {
    /// <summary>
    /// Interaction logic for OutputsGroupUserControl.xaml
    /// </summary>
    public partial class OutputsGroupUserControl : UserControl {
        #region Constructors

        public OutputsGroupUserControl() {
            InitializeComponent();
        }
        #endregion
    }
}
