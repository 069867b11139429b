using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Logic for the Interface Daughter Board pressure sensor module control.
    /// </summary>
    public partial class InterfaceDaughterBoardPressureSensorModuleUserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceDaughterBoardPressureSensorModuleUserControl"/> class.
        /// </summary>
        public InterfaceDaughterBoardPressureSensorModuleUserControl()
        {
            // Loads the XAML markup for this control; named elements are unset until this call
            // completes.
            this.InitializeComponent();
        }

        #endregion
    }
}
