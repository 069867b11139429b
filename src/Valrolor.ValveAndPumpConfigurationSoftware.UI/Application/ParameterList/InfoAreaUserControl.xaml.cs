/*
 * Code-behind for the info area; it only loads its XAML layout and has no logic of its own.
 */
using System.Windows;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
    public partial class InfoAreaUserControl : System.Windows.Controls.UserControl
    {
        public InfoAreaUserControl()
        {
            InitializeComponent();
        }
    }
}
