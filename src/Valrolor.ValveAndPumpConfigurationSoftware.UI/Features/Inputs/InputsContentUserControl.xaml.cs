/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to load the
 * visual tree its XAML declares.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs
{
	/// <summary>
	/// Interaction logic for InputsContentUserControl.xaml
	/// </summary>
	public partial class InputsContentUserControl : UserControl
	{
        #region Constructors
        public InputsContentUserControl()
		{
			this.InitializeComponent();
		}
		#endregion
	}
}
