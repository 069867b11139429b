/*
 * Code-behind that only loads the control's XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs;

public partial class MainboardInputConfigurationUserControl : UserControl
{
    public MainboardInputConfigurationUserControl()
    {
        InitializeComponent();
    }
}
