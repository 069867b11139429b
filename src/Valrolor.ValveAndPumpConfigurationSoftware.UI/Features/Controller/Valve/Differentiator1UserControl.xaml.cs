/*
 * Code-behind for a user control defined wholly in XAML; the only logic here is the constructor's
 * call that builds the markup's element tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaktionslogik für Differentiator1UserControl.xaml
    /// </summary>
    public partial class Differentiator1UserControl : UserControl
    {
        #region Standard controller methods

        public Differentiator1UserControl()
        {
            InitializeComponent();
        }

        #endregion Standard controller methods
    }
}
