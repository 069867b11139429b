/*
 * Code-behind for the start screen user control; its constructor only loads the XAML-defined
 * content through InitializeComponent and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;
using WpfApplication = System.Windows.Application;
using Valrolor.Windows;
using UserControl = System.Windows.Controls.UserControl;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    public partial class StartScreenUserControl : UserControl
    {
        public StartScreenUserControl()
        {
            this.InitializeComponent();
        }
    }
}
