/*
 * Code-behind whose only work is loading the control's XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs;

public partial class InternalPressureTransducerConfigurationUserControl : UserControl
{
    public InternalPressureTransducerConfigurationUserControl()
    {
        InitializeComponent();
    }
}
