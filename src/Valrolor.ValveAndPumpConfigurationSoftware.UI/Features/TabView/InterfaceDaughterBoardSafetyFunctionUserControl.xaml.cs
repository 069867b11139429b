using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Logic for the Interface Daughter Board safety function user control.
    /// </summary>
    public partial class InterfaceDaughterBoardSafetyFunctionUserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceDaughterBoardSafetyFunctionUserControl"/> class.
        /// </summary>
        public InterfaceDaughterBoardSafetyFunctionUserControl()
        {
            // Loads the XAML markup for this control; named elements become available only after
            // this call.
            this.InitializeComponent();
        }

        #endregion
    }
}
