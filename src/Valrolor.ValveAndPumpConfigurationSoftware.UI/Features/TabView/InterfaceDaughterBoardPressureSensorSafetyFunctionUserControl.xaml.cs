using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Logic for the Interface Daughter Board pressure sensor safety function user control.
    /// </summary>
    public partial class InterfaceDaughterBoardPressureSensorSafetyFunctionUserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceDaughterBoardPressureSensorSafetyFunctionUserControl"/> class.
        /// </summary>
        public InterfaceDaughterBoardPressureSensorSafetyFunctionUserControl()
        {
            // Loads the XAML markup; any element named in the markup is null before this call.
            this.InitializeComponent();
        }

        #endregion
    }
}
