/*
 * Code-behind for a WPF user control that holds no logic of its own. The constructor only calls
 * InitializeComponent to build the visual tree described in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs
{
    /// <summary>
    /// Interaction logic for EnablingSignalInputConfigurationUserControl.xaml
    /// </summary>
    public partial class EnablingSignalInputConfigurationUserControl : UserControl
    {
        #region Constructors
        public EnablingSignalInputConfigurationUserControl()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
