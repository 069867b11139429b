/*
 * Code-behind for a WPF user control. The constructor only calls InitializeComponent to load the
 * layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs
{
	/// <summary>
	/// Interaction logic for InputsGroupUserControl.xaml
	/// </summary>
	public partial class InputsGroupUserControl : UserControl
    {
        #region Constructors
        public InputsGroupUserControl()
		{
			this.InitializeComponent();
		}
		#endregion
	}
}
