/*
 * Code-behind for a user control defined in XAML; the constructor only loads that markup, and all
 * appearance and bindings come from the XAML.
 */
using System.Windows.Controls;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaktionslogik für FlowControllerUserControl.xaml
    /// </summary>
    public partial class FlowControllerUserControl : UserControl
    {
        #region Standard controller methods

        public FlowControllerUserControl()
        {
            InitializeComponent();
        }
        #endregion Standard controller methods
    }
}
