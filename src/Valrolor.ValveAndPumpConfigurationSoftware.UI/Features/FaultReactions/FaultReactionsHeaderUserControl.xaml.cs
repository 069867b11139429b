/*
 * Code-behind for the fault reactions header control. It only loads the XAML-defined layout in its
 * constructor and adds no behavior.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    /// <summary>
    /// Interaction logic for FaultReactionsHeaderUserControl.xaml
    /// </summary>
    public partial class FaultReactionsHeaderUserControl : UserControl
    {
        #region Constructors (1)

        public FaultReactionsHeaderUserControl()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
