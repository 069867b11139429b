/*
 * Code-behind for a user control whose content is declared entirely in XAML; the constructor only
 * calls InitializeComponent, and nothing else runs here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaktionslogik für MainStagePositionControllerUserControl.xaml
    /// </summary>
    public partial class MainStagePositionControllerUserControl : UserControl
    {
        #region Standard controller methods

        public MainStagePositionControllerUserControl()
        {
            InitializeComponent();
        }
        #endregion Standard controller methods
    }
}
