/*
 * Code-behind for a user control defined wholly in XAML; the constructor only calls
 * InitializeComponent to build the elements declared in the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaktionslogik für Differentiator2UserControl.xaml
    /// </summary>
    public partial class Differentiator2UserControl : UserControl
    {
        #region Standard controller methods

        public Differentiator2UserControl()
        {
            InitializeComponent();
        }

        #endregion Standard controller methods
    }
}
