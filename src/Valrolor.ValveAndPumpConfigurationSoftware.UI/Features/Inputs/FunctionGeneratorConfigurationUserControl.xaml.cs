/*
 * Code-behind for a WPF user control. Its constructor just calls InitializeComponent, so all
 * layout and bindings come from the paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs
{
	/// <summary>
	/// Interaction logic for FunctionGeneratorConfigurationUserControl.xaml
	/// </summary>
	public partial class FunctionGeneratorConfigurationUserControl : UserControl
	{
        #region Constructors
        public FunctionGeneratorConfigurationUserControl()
		{
			this.InitializeComponent();
		}
		#endregion
	}
}
