using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    /// <summary>
    /// Provides UI for the ether cat process data object data feature.
    /// </summary>
    public partial class EtherCatProcessDataObjectDataUserControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the control has no handlers of its own.
        /// </summary>
        public EtherCatProcessDataObjectDataUserControl()
        {
            InitializeComponent();
        }
    }
}
