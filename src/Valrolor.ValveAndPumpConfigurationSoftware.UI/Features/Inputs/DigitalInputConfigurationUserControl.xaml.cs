/*
 * Code-behind for a WPF user control. Its constructor only calls InitializeComponent, which loads
 * the layout and bindings declared in the matching XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs
{
	/// <summary>
	/// Interaction logic for DigitalInputConfigurationUserControl.xaml
	/// </summary>
	public partial class DigitalInputConfigurationUserControl : UserControl
	{
        #region Constructors
        public DigitalInputConfigurationUserControl()
        {
            this.InitializeComponent();
        }
        #endregion
	}
}
