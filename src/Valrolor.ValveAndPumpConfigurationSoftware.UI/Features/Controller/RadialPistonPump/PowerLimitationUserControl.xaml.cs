/*
 * Code-behind for a WPF user control that loads its XAML and exposes one shared command, which
 * calls UpdatePowerMaximum on a PowerLimitation parameter.
 */
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.RadialPistonPump;

/// <summary>
/// Interaction logic for PowerLimitationUserControl.xaml
/// </summary>
public partial class PowerLimitationUserControl : UserControl
{
    /// <summary>
    /// Static, so all instances share one command. Its can-execute predicate reports false for a
    /// null parameter.
    /// </summary>
    public static DelegateCommand<PowerLimitation> UpdatePowerMaximumCommand { get; private set; } =
        new(x => x is not null,
            x =>
            {
                x.UpdatePowerMaximum();
            });

    public PowerLimitationUserControl()
    {
        InitializeComponent();
    }
}
