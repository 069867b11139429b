/*
 * Code-behind for the pressure transducer view, exposing two shared commands and two formatted
 * strings to the control's markup. The static constructor creates both commands once for all
 * instances. Each command takes a PressureTransducerConfiguration, is enabled only when that
 * argument is non-null, and forwards to the matching update method on it. The tooltip and headline
 * text are built from localized format strings filled with the number of the transducer interface
 * behind the current DataContext.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;
using MADP = Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces.Properties.Resources;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces;

/// <summary>
/// Interaction logic for PressureTransducerConfigurationUserControl.xaml
/// </summary>
public partial class PressureTransducerConfigurationUserControl : System.Windows.Controls.UserControl
{
    static PressureTransducerConfigurationUserControl()
    {
        UpdateSystemPressureCommand = new(x => x is not null, x => x.UpdateSystemPressure());

        UpdateMaximumSignalCommand = new(x => x is not null, x => x.UpdateMaximumSignal());
    }

    public PressureTransducerConfigurationUserControl()
    {
        InitializeComponent();
    }

    public static Windows.DelegateCommand<PressureTransducerConfiguration> UpdateSystemPressureCommand { get; private set; }

    public static Windows.DelegateCommand<PressureTransducerConfiguration> UpdateMaximumSignalCommand { get; private set; }

    /// <summary>
    /// When DataContext is not a PressureTransducerConfiguration or has no interface, the
    /// null-conditional chain yields null, and string.Format leaves that placeholder empty.
    /// </summary>
    public string CalcToggleButtonToolTip
    {
        get => string.Format(MADP.PressureTransducerConfigurationUserControl_CalculatorButtonToolTip,
            (DataContext as PressureTransducerConfiguration)?.TransducerInterface?.Number);
    }

    public string CalcWindowHeadline
    {
        get => string.Format(MADP.PressureTransducerConfigurationUserControl_CalculatorWindowHeadline,
            (DataContext as PressureTransducerConfiguration)?.TransducerInterface?.Number);
    }
}
