/*
 * Code-behind for a user control whose content and bindings live entirely in its XAML; the
 * constructor only loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaktionslogik für DifferencePressureConfigurationUserControl.xaml
    /// </summary>
    public partial class DifferencePressureConfigurationUserControl : UserControl
    {
        #region Standard controller methods

        public DifferencePressureConfigurationUserControl()
        {
            InitializeComponent();
        }

        #endregion Standard controller methods
    }
}
