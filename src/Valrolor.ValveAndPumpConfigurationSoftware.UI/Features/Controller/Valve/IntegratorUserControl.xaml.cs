/*
 * Code-behind for a user control defined wholly in XAML; construction only calls
 * InitializeComponent to build its declared elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaktionslogik für IntegratorUserControl.xaml
    /// </summary>
    public partial class IntegratorUserControl : UserControl
    {
        #region Standard controller methods

        public IntegratorUserControl()
        {
            InitializeComponent();
        }

        #endregion Standard controller methods
    }
}
