/*
 * Code-behind for a user control whose elements and bindings come from its XAML; construction only
 * runs InitializeComponent, with no further logic added here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaktionslogik für FlowControllerCalculationUserControl.xaml
    /// </summary>
    public partial class FlowControllerCalculationUserControl : UserControl
    {
        #region Standard controller methods

        public FlowControllerCalculationUserControl()
        {
            InitializeComponent();
        }

        #endregion Standard controller methods
    }
}
