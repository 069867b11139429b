using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Logic for the Interface digital I/O control.
    /// </summary>
    public partial class InterfaceDIGIOUserControl : UserControl
    {
        #region Public Method
        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceDIGIOUserControl"/> class.
        /// </summary>
        public InterfaceDIGIOUserControl()
        {
            // Loads the XAML markup; elements named in the markup exist only once this call has
            // run.
            this.InitializeComponent();
        }

        #endregion
    }
}
