using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Logic for the Mainboard Analogue internal pressure transducer control.
    /// </summary>
    public partial class InterfaceMainboardAnalogueInternalPressureTransducerUserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceMainboardAnalogueInternalPressureTransducerUserControl"/> class.
        /// </summary>
        public InterfaceMainboardAnalogueInternalPressureTransducerUserControl()
        {
            // Loads the XAML markup for this control; any named element is null until this call
            // returns.
            this.InitializeComponent();
        }

        #endregion
    }
}
