using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Logic for the interface NVCE external LVDT control.
    /// </summary>
    public partial class InterfaceNvceExternalLvdtUserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceNvceExternalLvdtUserControl"/> class.
        /// </summary>
        public InterfaceNvceExternalLvdtUserControl()
        {
            // Loads the XAML markup for this control; named elements exist only after this call.
            this.InitializeComponent();
        }

        #endregion
    }
}
