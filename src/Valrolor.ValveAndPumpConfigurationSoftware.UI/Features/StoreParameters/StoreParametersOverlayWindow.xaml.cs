/*
 * Shows an overlay where the user edits a hydraulic device's startup configuration and asks the
 * device to store its parameters. When the window loads, it copies the state index, the
 * control-word flags and the default control mode from the model's StartupConfiguration into the
 * controls, and it hides the checkboxes and control-mode items that don't apply to the device
 * kind. Only after that does it attach change handlers, so the initial values are not echoed back.
 * Later checkbox and state changes go into StartupConfiguration, while a control-mode choice is
 * written straight to the device through DeviceShell. The four store buttons write a fixed value
 * to one of the stopar[0] to stopar[3] parameters and show a success or error banner from the
 * write callbacks, and updateCheckBoxes enables or disables dependent boxes from the selected mode
 * and the slave mode box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StoreParameters;

/// <summary>
/// Interaction logic for StoreParametersOverlayWindow.xaml
/// </summary>
public partial class StoreParametersOverlayWindow : ValrolorWindow
{
    /// <summary>
    /// The model is the only input. A null model is accepted: the Loaded handler then does nothing,
    /// and every store button ends in the general error.
    /// </summary>
    public StoreParametersOverlayWindow(IHydraulicDeviceModel deviceModel)
    {
        InitializeComponent();
        // The XAML bindings read the model through this DataContext, and the DeviceModel property
        // casts it back from here on every access.
        DataContext = deviceModel;

        // Setup runs on Loaded rather than directly in the constructor. It fills and hides
        // controls first and attaches the change handlers only at its end.
        Loaded += (sender, args) =>
        {
            // A null model leaves every control at its XAML defaults and attaches no change
            // handlers.
            if (deviceModel != null)
            {
                // Without a StartupConfiguration the controls are neither filled nor filtered, and
                // the matching check further down also skips attaching the handlers.
                if (deviceModel.StartupConfiguration != null)
                {
                    // SelectedDeviceStateIndex is used directly as an index into stateComboBox's
                    // items.
                    stateComboBox.SelectedIndex = deviceModel.StartupConfiguration.SelectedDeviceStateIndex;

                    pressureControllerCheckBox.IsChecked = deviceModel.StartupConfiguration.IsPressureControllerEnabled;
                    // Each checkbox is paired with DefaultControlWordParameter and a bit index for
                    // the tooltip service: pressure controller 8, slave mode 9, leakage
                    // compensation 10, power limitation 11, hold pressure enabled 13, hold
                    // pressure forced 14, ramp stop 15.
                    DeviceParameterInfoToolTipService.SetDeviceParameter(pressureControllerCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    DeviceParameterInfoToolTipService.SetBitIndex(pressureControllerCheckBox, 8);
                    slaveModeCheckBox.IsChecked = deviceModel.StartupConfiguration.IsSlaveModeEnabled;
                    DeviceParameterInfoToolTipService.SetDeviceParameter(slaveModeCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    DeviceParameterInfoToolTipService.SetBitIndex(slaveModeCheckBox, 9);
                    leakageCompensationCheckBox.IsChecked = deviceModel.StartupConfiguration.IsLeakageCompensationEnabled;
                    DeviceParameterInfoToolTipService.SetDeviceParameter(leakageCompensationCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    DeviceParameterInfoToolTipService.SetBitIndex(leakageCompensationCheckBox, 10);
                    powerLimitationCheckBox.IsChecked = deviceModel.StartupConfiguration.IsPowerLimitationEnabled;
                    DeviceParameterInfoToolTipService.SetDeviceParameter(powerLimitationCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    DeviceParameterInfoToolTipService.SetBitIndex(powerLimitationCheckBox, 11);
                    holdPressureEnabledCheckBox.IsChecked = deviceModel.StartupConfiguration.IsHoldPressureEnabled;
                    DeviceParameterInfoToolTipService.SetDeviceParameter(holdPressureEnabledCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    DeviceParameterInfoToolTipService.SetBitIndex(holdPressureEnabledCheckBox, 13);
                    holdPressureForcedCheckBox.IsChecked = deviceModel.StartupConfiguration.IsHoldPressureForced;
                    DeviceParameterInfoToolTipService.SetDeviceParameter(holdPressureForcedCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    DeviceParameterInfoToolTipService.SetBitIndex(holdPressureForcedCheckBox, 14);
                    rampStopCheckBox.IsChecked = deviceModel.StartupConfiguration.IsRampStopEnabled;
                    DeviceParameterInfoToolTipService.SetDeviceParameter(rampStopCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    DeviceParameterInfoToolTipService.SetBitIndex(rampStopCheckBox, 15);
                    axisInstallModePositiveDirectionCheckBox.IsChecked = deviceModel.StartupConfiguration.IsAxisInstallModePositiveDirectionEnabled;
                    DeviceParameterInfoToolTipService.SetDeviceParameter(axisInstallModePositiveDirectionCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    // The axis install boxes use bits 9 and 10 of the same control word as slave
                    // mode and leakage compensation. For the three device kinds handled below, at
                    // most one box of each pair stays visible: pumps hide the axis boxes, axis
                    // valves hide slave and leakage, and digital valves hide all four.
                    DeviceParameterInfoToolTipService.SetBitIndex(axisInstallModePositiveDirectionCheckBox, 9);
                    axisInstallModeNegativeDirectionCheckBox.IsChecked = deviceModel.StartupConfiguration.IsAxisInstallModeNegativeDirectionEnabled;
                    DeviceParameterInfoToolTipService.SetDeviceParameter(axisInstallModeNegativeDirectionCheckBox, deviceModel.StartupConfiguration.DefaultControlWordParameter);
                    DeviceParameterInfoToolTipService.SetBitIndex(axisInstallModeNegativeDirectionCheckBox, 10);

                    // The three type checks are separate ifs, not else-if, so a model implementing
                    // several interfaces runs each matching branch. Each branch first collapses
                    // every control-mode item, so the last matching branch decides the final
                    // visibility.
                    if (deviceModel is IRadialPistonPumpDeviceModel radialPistonPumpDeviceModel)
                    {
                        // Pumps hide hold pressure, ramp stop and both axis install boxes.
                        // Pressure controller, slave mode, leakage compensation and power
                        // limitation stay visible.
                        holdPressureEnabledCheckBox.Visibility = Visibility.Collapsed;
                        holdPressureForcedCheckBox.Visibility = Visibility.Collapsed;
                        rampStopCheckBox.Visibility = Visibility.Collapsed;
                        axisInstallModePositiveDirectionCheckBox.Visibility = Visibility.Collapsed;
                        axisInstallModeNegativeDirectionCheckBox.Visibility = Visibility.Collapsed;
                        // Every item starts collapsed and becomes visible only if its Tag matches
                        // the name of a supported mode, as produced by the enum's ToString.
                        foreach (ComboBoxItem item in controlModeComboBox.Items)
                        {
                            item.Visibility = Visibility.Collapsed;
                            foreach (var deviceControlMode in radialPistonPumpDeviceModel.SupportedControlModes)
                            {
                                // Pump tags may carry an "RKP" suffix. With PqClosedLoop
                                // supported, both "PqClosedLoop" and "PqClosedLoopRKP" match here,
                                // but the next check keeps the plain "PqClosedLoop" item
                                // collapsed, so pumps only ever show the RKP variant.
                                if (item.Tag.ToString() == deviceControlMode.ToString() || item.Tag.ToString() == deviceControlMode.ToString() + "RKP")
                                {
                                    if (item.Tag.ToString() != RadialPistonPumpControlMode.PqClosedLoop.ToString())
                                    {

                                        item.Visibility = Visibility.Visible;
                                        // Preselection maps each mode to the numeric code held in
                                        // DefaultControlModeParameter: stroke ring open/closed
                                        // loop 1/2, pressure control open/closed loop 3/4, pQ
                                        // closed loop 5. For example, a stored 4 selects the item
                                        // whose mode is PressureControlClosedLoop. A null
                                        // parameter makes every comparison false, so no item is
                                        // selected.
                                        if (deviceControlMode == RadialPistonPumpControlMode.StrokeRingPositionOpenLoop)
                                        {
                                            if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 1)
                                            {
                                                item.IsSelected = true;
                                                break;
                                            }
                                        }
                                        if (deviceControlMode == RadialPistonPumpControlMode.StrokeRingPositionClosedLoop)
                                        {
                                            if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 2)
                                            {
                                                item.IsSelected = true;
                                                break;
                                            }
                                        }
                                        if (deviceControlMode == RadialPistonPumpControlMode.PressureControlOpenLoop)
                                        {
                                            if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 3)
                                            {
                                                item.IsSelected = true;
                                                break;
                                            }
                                        }
                                        if (deviceControlMode == RadialPistonPumpControlMode.PressureControlClosedLoop)
                                        {
                                            if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 4)
                                            {
                                                item.IsSelected = true;
                                                break;
                                            }
                                        }
                                        if (deviceControlMode == RadialPistonPumpControlMode.PqClosedLoop)
                                        {
                                            if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 5)
                                            {
                                                item.IsSelected = true;
                                                break;
                                            }
                                        }
                                        // After the first mode matching this item, the search for
                                        // it stops, whether or not the item was selected.
                                        break;
                                    }
                                }

                            }
                        }
                    }
                    // Digital valves hide slave mode, leakage compensation, power limitation and
                    // both axis install boxes. Their tags must equal the mode name exactly, with
                    // no RKP suffix.
                    if (deviceModel is IDigitalControlValveDeviceModel digitalControlValveDeviceModel)
                    {
                        slaveModeCheckBox.Visibility = Visibility.Collapsed;
                        leakageCompensationCheckBox.Visibility = Visibility.Collapsed;
                        powerLimitationCheckBox.Visibility = Visibility.Collapsed;
                        axisInstallModePositiveDirectionCheckBox.Visibility = Visibility.Collapsed;
                        axisInstallModeNegativeDirectionCheckBox.Visibility = Visibility.Collapsed;
                        foreach (ComboBoxItem item in controlModeComboBox.Items)
                        {
                            // The visibility rule is the same as for pumps: collapsed unless a
                            // supported mode name matches the tag.
                            item.Visibility = Visibility.Collapsed;
                            foreach (var deviceControlMode in digitalControlValveDeviceModel.SupportedControlModes)
                            {

                                if (item.Tag.ToString() == deviceControlMode.ToString())
                                {
                                    item.Visibility = Visibility.Visible;
                                    // Valve codes are spool position open/closed loop 1/2,
                                    // pressure control 3/4, pQ 5, FlowControl 13 and PFlowControl
                                    // 14. These are the same numbers the write switch further down
                                    // sends for these tags.
                                    if (deviceControlMode == DigitalControlValveControlMode.SpoolPositionOpenLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 1)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == DigitalControlValveControlMode.SpoolPositionClosedLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 2)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == DigitalControlValveControlMode.PressureControlOpenLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 3)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == DigitalControlValveControlMode.PressureControlClosedLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 4)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == DigitalControlValveControlMode.PqClosedLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 5)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == DigitalControlValveControlMode.FlowControl)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 13)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == DigitalControlValveControlMode.PFlowControl)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 14)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    // Once this item's mode is found, the search for the item
                                    // ends.
                                    break;
                                }
                            }

                        }
                    }
                    // Axis valves keep the hold pressure, ramp stop and both axis install boxes,
                    // and hide slave mode, leakage compensation and power limitation.
                    if (deviceModel is IAxisControlValveDeviceModel axisControlValveDeviceModel)
                    {
                        slaveModeCheckBox.Visibility = Visibility.Collapsed;
                        leakageCompensationCheckBox.Visibility = Visibility.Collapsed;
                        powerLimitationCheckBox.Visibility = Visibility.Collapsed;
                        foreach (ComboBoxItem item in controlModeComboBox.Items)
                        {
                            // Items are filtered the same way as for digital valves.
                            item.Visibility = Visibility.Collapsed;
                            foreach (var deviceControlMode in axisControlValveDeviceModel.SupportedControlModes)
                            {
                                if (item.Tag.ToString() == deviceControlMode.ToString())
                                {
                                    item.Visibility = Visibility.Visible;
                                    if (deviceControlMode == AxisControlValveControlMode.SpoolPositionOpenLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 1)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == AxisControlValveControlMode.SpoolPositionClosedLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 2)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == AxisControlValveControlMode.PressureControlOpenLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 3)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == AxisControlValveControlMode.PressureControlClosedLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 4)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == AxisControlValveControlMode.PqClosedLoop)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 5)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    // Axis valves add code 9 for AxisPosition, 7 for AxisVelocity
                                    // and 8 for ForceControl. Each mode is tested against its own
                                    // single code, so the order of these checks does not change
                                    // the result.
                                    if (deviceControlMode == AxisControlValveControlMode.AxisPosition)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 9)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == AxisControlValveControlMode.AxisVelocity)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 7)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == AxisControlValveControlMode.ForceControl)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 8)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == AxisControlValveControlMode.FlowControl)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 13)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (deviceControlMode == AxisControlValveControlMode.PFlowControl)
                                    {
                                        if (deviceModel.StartupConfiguration.DefaultControlModeParameter?.Value == 14)
                                        {
                                            item.IsSelected = true;
                                            break;
                                        }
                                    }
                                    break;
                                }

                            }
                        }
                    }
                }

                // The handlers are attached only after the initial values were set above. Setting
                // SelectedIndex, IsChecked and IsSelected during loading therefore fires none of
                // them and sends no preselected control mode back to the device.
                if (deviceModel.StartupConfiguration != null)
                {
                    // The state index is stored only in StartupConfiguration. Nothing is written
                    // to the device here.
                    stateComboBox.SelectionChanged += (s, a) => { deviceModel.StartupConfiguration.SelectedDeviceStateIndex = stateComboBox.SelectedIndex; };
                    // Unlike the checkboxes, a control-mode choice is written to the device at
                    // once: the same code goes to SetWriteLock and to ToByteArray, and
                    // DeviceShell.Write sends it. The "!" operators only silence nullability, so
                    // DefaultControlModeParameter and DeviceShell must be non-null whenever the
                    // selection changes.
                    controlModeComboBox.SelectionChanged += (s, a) =>
                    {
                        if (controlModeComboBox.SelectedItem is ComboBoxItem selectedItem)
                        {
                            // A tag not listed in the switch matches no case and writes nothing.
                            switch (selectedItem.Tag.ToString())
                            {
                                case "StrokeRingPositionOpenLoop":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(1);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(1));
                                    break;
                                case "StrokeRingPositionClosedLoop":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(2);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(2));
                                    break;
                                // Spool position reuses the stroke ring codes 1 and 2. Load-time
                                // preselection matches them against the stroke ring modes for
                                // pumps and against the spool position modes for valves.
                                case "SpoolPositionOpenLoop":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(1);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(1));
                                    break;
                                case "SpoolPositionClosedLoop":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(2);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(2));
                                    break;
                                case "PressureControlOpenLoop":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(3);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(3));
                                    break;
                                case "PressureControlClosedLoop":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(4);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(4));
                                    break;
                                // The plain and the RKP pQ tags both send code 5, matching the
                                // code that preselection expects for pQ closed loop on pumps and
                                // valves.
                                case "PqClosedLoop":
                                case "PqClosedLoopRKP":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(5);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(5));
                                    break;
                                // The axis codes 9, 7 and 8 are the values that preselection
                                // compares against for axis valves.
                                case "AxisPosition":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(9);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(9));
                                    break;
                                case "AxisVelocity":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(7);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(7));
                                    break;
                                case "ForceControl":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(8);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(8));
                                    break;
                                // The codes 13 and 14 are used for both valve kinds.
                                case "FlowControl":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(13);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(13));
                                    break;
                                case "PFlowControl":
                                    deviceModel.StartupConfiguration.DefaultControlModeParameter!.SetWriteLock(14);
                                    deviceModel.DeviceShell!.Write(deviceModel.StartupConfiguration.DefaultControlModeParameter, deviceModel.StartupConfiguration.DefaultControlModeParameter.ToByteArray(14));
                                    break;
                            }
                        }
                    };
                    // Checked and Unchecked both copy the box's current state into the model; a
                    // null IsChecked is stored as false. These handlers update
                    // StartupConfiguration only and write nothing to the device.
                    pressureControllerCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsPressureControllerEnabled = pressureControllerCheckBox.IsChecked ?? false;
                    };
                    pressureControllerCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsPressureControllerEnabled = pressureControllerCheckBox.IsChecked ?? false;
                    };
                    slaveModeCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsSlaveModeEnabled = slaveModeCheckBox.IsChecked ?? false;
                    };
                    slaveModeCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsSlaveModeEnabled = slaveModeCheckBox.IsChecked ?? false;
                    };
                    leakageCompensationCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsLeakageCompensationEnabled = leakageCompensationCheckBox.IsChecked ?? false;
                    };
                    leakageCompensationCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsLeakageCompensationEnabled = leakageCompensationCheckBox.IsChecked ?? false;
                    };
                    powerLimitationCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsPowerLimitationEnabled = powerLimitationCheckBox.IsChecked ?? false;
                    };
                    powerLimitationCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsPowerLimitationEnabled = powerLimitationCheckBox.IsChecked ?? false;
                    };
                    holdPressureEnabledCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsHoldPressureEnabled = holdPressureEnabledCheckBox.IsChecked ?? false;
                    };
                    holdPressureEnabledCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsHoldPressureEnabled = holdPressureEnabledCheckBox.IsChecked ?? false;
                    };

                    holdPressureForcedCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsHoldPressureForced = holdPressureForcedCheckBox.IsChecked ?? false;
                    };
                    holdPressureForcedCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsHoldPressureForced = holdPressureForcedCheckBox.IsChecked ?? false;
                    };

                    rampStopCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsRampStopEnabled = rampStopCheckBox.IsChecked ?? false;
                    };
                    rampStopCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsRampStopEnabled = rampStopCheckBox.IsChecked ?? false;
                    };

                    axisInstallModePositiveDirectionCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsAxisInstallModePositiveDirectionEnabled = axisInstallModePositiveDirectionCheckBox.IsChecked ?? false;
                    };
                    axisInstallModePositiveDirectionCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsAxisInstallModePositiveDirectionEnabled = axisInstallModePositiveDirectionCheckBox.IsChecked ?? false;
                    };

                    axisInstallModeNegativeDirectionCheckBox.Checked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsAxisInstallModeNegativeDirectionEnabled = axisInstallModeNegativeDirectionCheckBox.IsChecked ?? false;
                    };
                    axisInstallModeNegativeDirectionCheckBox.Unchecked += (s, a) =>
                    {
                        deviceModel.StartupConfiguration.IsAxisInstallModeNegativeDirectionEnabled = axisInstallModeNegativeDirectionCheckBox.IsChecked ?? false;
                    };
                }
            }
        };

        // The four store buttons differ only in the index of the stopar parameter they pass, from
        // 0 to 3.
        allButton.Click += (sender, args) =>
        {
            storeParameters("stopar[0]");
        };
        communicationButton.Click += (sender, args) =>
        {
            storeParameters("stopar[1]");
        };
        applicationButton.Click += (sender, args) =>
        {
            storeParameters("stopar[2]");
        };
        manufacturerButton.Click += (sender, args) =>
        {
            storeParameters("stopar[3]");
        };
    }

    /// <summary>
    /// This is re-read from DataContext on every access. It is null when the model is not a
    /// HydraulicDeviceModel, even if it implements the interfaces checked on load, and
    /// storeParameters then shows the general error.
    /// </summary>
    private HydraulicDeviceModel DeviceModel => DataContext as HydraulicDeviceModel;

    /// <summary>
    /// Takes the name of the store parameter to write. Both banners are cleared first, so a result
    /// from an earlier click does not stay visible while the new request runs.
    /// </summary>
    private void storeParameters(string deviceParameterName)
    {
        successBorder.Visibility = Visibility.Collapsed;
        errorTextBlock.Text = "";
        errorBorder.Visibility = Visibility.Collapsed;
        if (DeviceModel != null)
        {
            // An offline device gets the specific not-connected message, and no write is
            // attempted.
            if (DeviceModel.DeviceShell.DeviceConnectionType == DeviceConnectionType.Offline)
            {
                errorTextBlock.Text = Properties.Resources.StoreParametersOverlayWindow_DeviceNotConnectedErrorMessage;
                errorBorder.Visibility = Visibility.Visible;
                return;
            }
            // The parameter must exist in the device's parameter list and be an
            // IntegerDeviceParameter. Otherwise control falls through to the general error at the
            // end of the method.
            if (DeviceModel.DeviceShell.DeviceParameterList.Find(deviceParameterName) is IntegerDeviceParameter device_store_all_parameters)
            {
                // The same fixed value goes to SetWriteLock and to ToByteArray, following the same
                // pattern as the control-mode writes.
                device_store_all_parameters.SetWriteLock(1702257011);
                // The completion callbacks go through the banners' Dispatcher with Invoke, so they
                // can update controls from whatever thread Write calls them on. On success, the
                // change monitor marks the current configuration as the revisioned state before
                // the success banner is shown.
                DeviceModel.DeviceShell.Write(device_store_all_parameters, device_store_all_parameters.ToByteArray(1702257011),
                    successCompleteAction: p => successBorder.Dispatcher.Invoke(new Action(() =>
                    {
                        DeviceModel.ConfigurationChangeMonitor.MarkAsRevisionedState();
                        successBorder.Visibility = Visibility.Visible;
                    })),
                    failCompleteAction: p => errorBorder.Dispatcher.Invoke(new Action(() =>
                    {
                        // The download abort code is shown as text when present. A missing
                        // transmission or a missing abort code falls back to the general error
                        // message.
                        errorTextBlock.Text = (p.LastDownloadTransmission?.AbortCode != null) ? p.LastDownloadTransmission?.AbortCode.ToString() : Properties.Resources.StoreParametersOverlayWindow_GeneralErrorMessage;
                        errorBorder.Visibility = Visibility.Visible;
                    })));

                // The method returns right after starting the write, and the outcome is shown only
                // through the callbacks.
                return;
            }
        }
        // This point is reached with a null DeviceModel, or when the parameter is missing or not
        // an integer parameter.
        errorTextBlock.Text = Properties.Resources.StoreParametersOverlayWindow_GeneralErrorMessage;
        errorBorder.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Both handlers call updateCheckBoxes, so the enabled states always follow the control mode
    /// and the slave mode together.
    /// </summary>
    private void controlModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        updateCheckBoxes();
    }

    /// <summary>
    /// Slave mode matters only in the pump branch. For valves, this call just recomputes the
    /// pressure controller box from the selected mode.
    /// </summary>
    private void slaveModeCheckBox_CheckedChanged(object sender, RoutedEventArgs args)
    {
        updateCheckBoxes();
    }

    /// <summary>
    /// Only IsEnabled changes here, never IsChecked or visibility, and nothing happens while no
    /// control-mode item is selected. The device checks are else-if, so only the first matching
    /// kind is applied.
    /// </summary>
    private void updateCheckBoxes()
    {
        if (DeviceModel is IDigitalControlValveDeviceModel)
        {
            if (controlModeComboBox.SelectedItem is ComboBoxItem item_value)
            {
                // StartsWith on the enum name means any tag beginning with "PqClosedLoop" enables
                // the pressure controller box, and every other mode disables it.
                if (item_value.Tag.ToString().StartsWith(DigitalControlValveControlMode.PqClosedLoop.ToString()))
                {
                    pressureControllerCheckBox.IsEnabled = true;
                }
                else
                {
                    pressureControllerCheckBox.IsEnabled = false;
                }
            }
        }
        else if (DeviceModel is IAxisControlValveDeviceModel)
        {
            // Axis valves use the same rule as digital valves.
            if (controlModeComboBox.SelectedItem is ComboBoxItem item_value)
            {
                if (item_value.Tag.ToString().StartsWith(AxisControlValveControlMode.PqClosedLoop.ToString()))
                {
                    pressureControllerCheckBox.IsEnabled = true;
                }
                else
                {
                    pressureControllerCheckBox.IsEnabled = false;
                }
            }
        }
        else if (DeviceModel is IRadialPistonPumpDeviceModel)
        {
            if (controlModeComboBox.SelectedItem is ComboBoxItem item_value)
            {
                // Pumps compare against "PqClosedLoopRKP", the only pQ item they show. In that
                // mode, the pressure controller and both hold pressure boxes are enabled unless
                // slave mode is checked. In any other mode they are disabled, whatever the slave
                // mode state.
                if (item_value.Tag.ToString().StartsWith(RadialPistonPumpControlMode.PqClosedLoop + "RKP"))
                {
                    pressureControllerCheckBox.IsEnabled = !(slaveModeCheckBox.IsChecked ?? false);
                    holdPressureEnabledCheckBox.IsEnabled = !(slaveModeCheckBox.IsChecked ?? false);
                    holdPressureForcedCheckBox.IsEnabled = !(slaveModeCheckBox.IsChecked ?? false);
                }
                else
                {
                    pressureControllerCheckBox.IsEnabled = false;
                    holdPressureEnabledCheckBox.IsEnabled = false;
                    holdPressureForcedCheckBox.IsEnabled = false;
                }

                // Leakage compensation, power limitation and ramp stop depend only on slave mode:
                // with slave mode checked, all three are disabled in every mode. Ramp stop is
                // hidden for pumps, but its enabled state is still set here.
                leakageCompensationCheckBox.IsEnabled = !(slaveModeCheckBox.IsChecked ?? false);
                powerLimitationCheckBox.IsEnabled = !(slaveModeCheckBox.IsChecked ?? false);
                rampStopCheckBox.IsEnabled = !(slaveModeCheckBox.IsChecked ?? false);
            }
        }
    }
}
