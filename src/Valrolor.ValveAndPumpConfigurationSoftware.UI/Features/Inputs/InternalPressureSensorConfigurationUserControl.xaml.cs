/*
 * Selects the starting tab of this control each time it becomes visible, based on the internal
 * name of the value parameter of the internal pressure sensor in its DataContext.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs;

public partial class InternalPressureSensorConfigurationUserControl : UserControl
{
    public InternalPressureSensorConfigurationUserControl()
    {
        InitializeComponent();

        // The handler runs on every visibility change but acts only when the control becomes
        // visible. Hiding the control leaves the current tab unchanged.
        IsVisibleChanged += (s, a) =>
            {
                if (IsVisible)
                {
                    var internalPressureSensor = DataContext as InternalPressureSensor;

                    if (internalPressureSensor is not null)
                    {
                        // Three known names map to tabs 1 to 3. For example, "prsmd1val" selects
                        // index 2. Any other name selects tab 0.
                        switch (internalPressureSensor.ValueDeviceParameter.InternalName)
                        {
                            case "prsmd0val":
                            {
                                TabControl.SelectedIndex = 1;
                                break;
                            }
                            case "prsmd1val":
                            {
                                TabControl.SelectedIndex = 2;
                                break;
                            }
                            case "prsmd2val":
                            {
                                TabControl.SelectedIndex = 3;
                                break;
                            }
                            default:
                            {
                                TabControl.SelectedIndex = 0;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A null DataContext, or one that is not an InternalPressureSensor, also
                        // falls back to the first tab.
                        TabControl.SelectedIndex = 0;
                    }
                }
            };
    }
}
