using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Logic for the Mainboard Analogue control.
    /// </summary>
    public partial class InterfaceMainboardAnalogueUserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceMainboardAnalogueUserControl"/> class.
        /// </summary>
        public InterfaceMainboardAnalogueUserControl()
        {
            // Loads the XAML markup; named elements from it are unset before this call.
            this.InitializeComponent();
        }

        #endregion
    }
}
