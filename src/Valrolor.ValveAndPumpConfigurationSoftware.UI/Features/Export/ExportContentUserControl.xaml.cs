/*
 * Code-behind for a WPF user control whose only work is loading its XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Export
{
	public partial class ExportContentUserControl : UserControl
	{
		#region Constructors

		public ExportContentUserControl()
		{
			InitializeComponent();
		}

        #endregion Constructors
    }
}
