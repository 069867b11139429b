/*
 * Shows the ratio of two device parameters as an editable percentage, and turns an edited
 * percentage back into a numerator/denominator pair that it writes to the device. Assigning
 * NumeratorDeviceParameter or DenominatorDeviceParameter subscribes to that parameter's
 * PropertyChanged, and a Value change recomputes PercentageValue and its culture-formatted text.
 * Editing PercentageValueString runs the reverse path: parse the text, pick a denominator by
 * magnitude bucket, compute the numerator, then write numerator and denominator in sequence. The
 * shared IsUpdateInProgress flag keeps the two paths from triggering each other. Visibility
 * changes detach and reattach the event handlers.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

/// <summary>
/// The display path accepts any pair of NumericDeviceParameter objects. An edited percentage is
/// only written when both parameters are IntegerDeviceParameter or both are DoubleDeviceParameter;
/// with mixed or other subtypes an edit has no effect.
/// </summary>
public class LabeledDeviceParameterFactorControl : Control
{
    public static readonly DependencyProperty LabelProperty = DependencyProperty
        .Register("Label", typeof(string), typeof(LabeledDeviceParameterFactorControl),
            new PropertyMetadata((object?)null));

    public static readonly DependencyProperty NumeratorInternalNameProperty = DependencyProperty.Register(
        "NumeratorInternalName", typeof(string), typeof(LabeledDeviceParameterFactorControl),
        new PropertyMetadata((object?)null));

    public static readonly DependencyProperty DenominatorInternalNameProperty = DependencyProperty.Register(
        "DenominatorInternalName", typeof(string), typeof(LabeledDeviceParameterFactorControl),
        new PropertyMetadata((object?)null));

    public static readonly DependencyProperty DeviceParameterControlWidthProperty = DependencyProperty.Register(
        "DeviceParameterControlWidth", typeof(double), typeof(LabeledDeviceParameterFactorControl),
        new PropertyMetadata(110.0));

    /// <summary>
    /// The change callback moves the PropertyChanged subscription from the old parameter to the new
    /// one and refreshes the percentage. The denominator property uses the same handler.
    /// </summary>
    public static readonly DependencyProperty NumeratorDeviceParameterProperty = DependencyProperty.Register(
        "NumeratorDeviceParameter", typeof(DeviceParameter), typeof(LabeledDeviceParameterFactorControl),
        new PropertyMetadata((object?)null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs a)
        {
            (s as LabeledDeviceParameterFactorControl)?.OnDeviceParameterChanged(a);
        }));

    public static readonly DependencyProperty DenominatorDeviceParameterProperty = DependencyProperty.Register(
        "DenominatorDeviceParameter", typeof(DeviceParameter), typeof(LabeledDeviceParameterFactorControl),
        new PropertyMetadata((object?)null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs a)
        {
            (s as LabeledDeviceParameterFactorControl)?.OnDeviceParameterChanged(a);
        }));

    /// <summary>
    /// Holds the last percentage, either computed from the device and rounded to two decimals, or
    /// accepted from the text. Out-of-range or unparsable text leaves it unchanged.
    /// </summary>
    public static readonly DependencyProperty PercentageValueProperty = DependencyProperty.Register(
        "PercentageValue", typeof(decimal), typeof(LabeledDeviceParameterFactorControl),
        new PropertyMetadata(decimal.Zero));

    /// <summary>
    /// Every change runs UpdateFromPercentageValueString, including changes the control makes
    /// itself. Those self-made changes are filtered out there by IsUpdateInProgress.
    /// </summary>
    public static readonly DependencyProperty PercentageValueStringProperty = DependencyProperty.Register(
        "PercentageValueString", typeof(string), typeof(LabeledDeviceParameterFactorControl), new PropertyMetadata("",
            delegate(DependencyObject s, DependencyPropertyChangedEventArgs a)
            {
                (s as LabeledDeviceParameterFactorControl)?.UpdateFromPercentageValueString();
            }));

    public static readonly DependencyProperty InvisibilityProperty = DependencyProperty.Register("Invisibility",
        typeof(Visibility), typeof(LabeledDeviceParameterFactorControl), new PropertyMetadata(Visibility.Hidden));

    public static readonly DependencyProperty VisibilityOfLabelProperty = DependencyProperty.Register(
        "VisibilityOfLabel", typeof(Visibility), typeof(LabeledDeviceParameterFactorControl),
        new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty ShowPlaceholderProperty = DependencyProperty.Register("ShowPlaceholder",
        typeof(bool), typeof(LabeledDeviceParameterFactorControl), new PropertyMetadata(false));

    /// <summary>
    /// Reentrancy guard shared by both directions. It is true from the start of a device-to-text
    /// refresh or a text-to-device write until that work finishes or a write callback clears it.
    /// While it is set, a change made by one path is ignored by the other.
    /// </summary>
    private bool IsUpdateInProgress { get; set; }

    /// <summary>
    /// Set when the handlers were detached on hiding. Becoming visible then reattaches them once,
    /// and a control that was never detached is not subscribed a second time.
    /// </summary>
    private bool DeviceParameterPropertyChangedEventsUnregistered { get; set; }

    /// <summary>
    /// Receives the out-of-range error text; the control itself only ever writes to it.
    /// </summary>
    public ErrorDecorationInformation ErrorDecorationInformation { get; } = new ErrorDecorationInformation();

    /// <summary>
    /// Makes WPF look up the default style keyed by this type, so the control's appearance comes
    /// from its themed template.
    /// </summary>
    static LabeledDeviceParameterFactorControl()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledDeviceParameterFactorControl),
            new FrameworkPropertyMetadata(typeof(LabeledDeviceParameterFactorControl)));
    }

    public LabeledDeviceParameterFactorControl()
    {
        // While hidden, the control detaches both parameter handlers and the culture handler, and
        // it reattaches them when shown again. A hidden control therefore neither reacts to device
        // values nor stays referenced by the global localization event. The culture handler is
        // added on every change to visible and removed on every change to hidden, which keeps the
        // two balanced.
        base.IsVisibleChanged += delegate
        {
            if (!base.IsVisible)
            {
                if (NumeratorDeviceParameter != null)
                {
                    NumeratorDeviceParameter.PropertyChanged -= OnDeviceParameterPropertyChanged;
                }

                if (DenominatorDeviceParameter != null)
                {
                    DenominatorDeviceParameter.PropertyChanged -= OnDeviceParameterPropertyChanged;
                }

                DeviceParameterPropertyChangedEventsUnregistered = true;
                LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCultureChanged -=
                    CurrentEnvironment_CurrentLocalizationCultureChanged;
            }
            else
            {
                // False on the first show, because OnDeviceParameterChanged has already
                // subscribed. This prevents the handler from being added twice.
                if (DeviceParameterPropertyChangedEventsUnregistered)
                {
                    if (NumeratorDeviceParameter != null)
                    {
                        NumeratorDeviceParameter.PropertyChanged += OnDeviceParameterPropertyChanged;
                    }

                    if (DenominatorDeviceParameter != null)
                    {
                        DenominatorDeviceParameter.PropertyChanged += OnDeviceParameterPropertyChanged;
                    }

                    DeviceParameterPropertyChangedEventsUnregistered = false;
                }

                LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCultureChanged +=
                    CurrentEnvironment_CurrentLocalizationCultureChanged;
            }
        };
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string NumeratorInternalName
    {
        get => (string)GetValue(NumeratorInternalNameProperty);
        set => SetValue(NumeratorInternalNameProperty, value);
    }

    public string DenominatorInternalName
    {
        get => (string)GetValue(DenominatorInternalNameProperty);
        set => SetValue(DenominatorInternalNameProperty, value);
    }

    public double DeviceParameterControlWidth
    {
        get => (double)GetValue(DeviceParameterControlWidthProperty);
        set => SetValue(DeviceParameterControlWidthProperty, value);
    }

    public DeviceParameter? NumeratorDeviceParameter
    {
        get => (DeviceParameter?)GetValue(NumeratorDeviceParameterProperty);
        set => SetValue(NumeratorDeviceParameterProperty, value);
    }

    public DeviceParameter? DenominatorDeviceParameter
    {
        get => (DeviceParameter?)GetValue(DenominatorDeviceParameterProperty);
        set => SetValue(DenominatorDeviceParameterProperty, value);
    }

    public decimal PercentageValue
    {
        get => (decimal)GetValue(PercentageValueProperty);
        set => SetValue(PercentageValueProperty, value);
    }

    public string PercentageValueString
    {
        get => (string)GetValue(PercentageValueStringProperty);
        set => SetValue(PercentageValueStringProperty, value);
    }

    public Visibility Invisibility
    {
        get => (Visibility)GetValue(InvisibilityProperty);
        set => SetValue(InvisibilityProperty, value);
    }

    public Visibility VisibilityOfLabel
    {
        get => (Visibility)GetValue(VisibilityOfLabelProperty);
        set => SetValue(VisibilityOfLabelProperty, value);
    }

    public bool ShowPlaceholder
    {
        get => (bool)GetValue(ShowPlaceholderProperty);
        set => SetValue(ShowPlaceholderProperty, value);
    }

    /// <summary>
    /// Works for either property because it only looks at the old and new values. A null new value
    /// only unsubscribes and leaves PercentageValue as it was.
    /// </summary>
    private void OnDeviceParameterChanged(DependencyPropertyChangedEventArgs args)
    {
        if (args.OldValue is DeviceParameter)
        {
            (args.OldValue as DeviceParameter).PropertyChanged -= OnDeviceParameterPropertyChanged;
        }

        if (args.NewValue is DeviceParameter)
        {
            (args.NewValue as DeviceParameter).PropertyChanged += OnDeviceParameterPropertyChanged;
            // Recomputes at once so the display reflects the newly bound parameter. The
            // recomputation does nothing while the other parameter is still null.
            UpdateFromDeviceParameter();
        }
    }

    private void OnDeviceParameterPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Only Value changes matter; other property notifications are ignored.
        if (args.PropertyName == "Value")
        {
            // Device updates can arrive on another thread, and WPF dependency properties must be
            // set on the dispatcher thread. Such updates are therefore queued with BeginInvoke,
            // which does not block the sender.
            if (base.Dispatcher.CheckAccess())
            {
                UpdateFromDeviceParameter();
            }
            else
            {
                base.Dispatcher.BeginInvoke(new Action(delegate { UpdateFromDeviceParameter(); }));
            }
        }
    }

    /// <summary>
    /// The text is reformatted in the new culture. IsUpdateInProgress is held while doing so, so the
    /// reformatted text only refreshes the display. Invoke waits for the UI thread,
    /// unlike the BeginInvoke used for Value changes.
    /// </summary>
    private void CurrentEnvironment_CurrentLocalizationCultureChanged(object sender, EventArgs args)
    {
        if (base.Dispatcher.CheckAccess())
        {
            RefreshPercentageValueString();
            return;
        }

        base.Dispatcher.Invoke(new Action(delegate { RefreshPercentageValueString(); }));
    }

    /// <summary>
    /// Restores the previous guard value instead of clearing it. A call made while a device write
    /// is in flight therefore keeps that write's guard set.
    /// </summary>
    private void RefreshPercentageValueString()
    {
        bool wasUpdateInProgress = IsUpdateInProgress;
        IsUpdateInProgress = true;
        UpdatePercentageValueString();
        IsUpdateInProgress = wasUpdateInProgress;
    }

    /// <summary>
    /// Always uses two decimals in the current localization culture, so 12.5 becomes "12.50" or
    /// "12,50" depending on the decimal separator. Setting the property fires
    /// UpdateFromPercentageValueString, so the caller's IsUpdateInProgress value decides whether
    /// this text is acted on.
    /// </summary>
    private void UpdatePercentageValueString()
    {
        PercentageValueString = string.Format(
            LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture, "{0:f2}", PercentageValue);
    }

    /// <summary>
    /// Dispatches on the runtime types of both parameters. Only an integer pair or a double pair is
    /// handled; anything else makes the edit do nothing.
    /// </summary>
    private void UpdateFromPercentageValueString()
    {
        if (NumeratorDeviceParameter is IntegerDeviceParameter numeratorIntegerParameter &&
            DenominatorDeviceParameter is IntegerDeviceParameter denominatorIntegerParameter)
        {
            UpdateFromPercentageValueString(numeratorIntegerParameter, denominatorIntegerParameter);
            return;
        }

        if (NumeratorDeviceParameter is DoubleDeviceParameter numeratorDoubleParameter &&
            DenominatorDeviceParameter is DoubleDeviceParameter denominatorDoubleParameter)
        {
            UpdateFromPercentageValueString(numeratorDoubleParameter, denominatorDoubleParameter);
        }
    }

    /// <summary>
    /// Converts the edited percentage into an integer numerator/denominator pair scaled from the
    /// numerator's MaxValue. It stores the pair in both parameters and writes them to the device,
    /// numerator first.
    /// </summary>
    private void UpdateFromPercentageValueString(IntegerDeviceParameter numeratorDeviceParameter,
        IntegerDeviceParameter denominatorDeviceParameter)
    {
        // Tag gets a new GUID string on every call, before any guard is checked, so it changes
        // even when the edit is then ignored.
        base.Tag = Guid.NewGuid().ToString();
        if (IsUpdateInProgress || numeratorDeviceParameter == null || denominatorDeviceParameter == null)
        {
            return;
        }

        LocalizationEnvironment currentEnvironment = LocalizationEnvironment.CurrentEnvironment;
        // NumberStyles.Float accepts a leading sign, a decimal point and an exponent, but no
        // thousands separators. The separators are those of the current localization culture.
        if (!decimal.TryParse(PercentageValueString, NumberStyles.Float,
                currentEnvironment.CurrentLocalizationCulture, out var result))
        {
            // Unparsable text is replaced by the current PercentageValue formatted in the current
            // culture. Only the display is refreshed; nothing is written to the device.
            RefreshPercentageValueString();
            return;
        }

        // Set before the values are touched. Any Value notification raised by the assignments or
        // the writes then returns at UpdateFromDeviceParameter's guard.
        IsUpdateInProgress = true;
        double maxValue = numeratorDeviceParameter.MaxValue;
        long denominator;
        long numerator;
        // Bucket widths double each time. From 100% upward each bucket halves the denominator,
        // starting at (maxValue + 1) / 2, so the numerator stays near or below maxValue + 1. For
        // maxValue 32767: 50% gives denominator 32767 and numerator round(16383.5) = 16384,
        // because Math.Round rounds halves to even. 150% gives 16384 and 24576, and 250% gives
        // 8192 and 20480.
        if (decimal.Zero <= result && result < 100m)
        {
            denominator = (long)Math.Round(maxValue);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (100m <= result && result < 200m)
        {
            // For maxValue 32767, (maxValue + 1) / 2 is exactly 16384. Math.Round only changes the
            // result when maxValue + 1 is not divisible by the bucket's power of two.
            denominator = (long)Math.Round((maxValue + 1.0) / 2.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (200m <= result && result < 400m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 4.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (400m <= result && result < 800m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 8.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (800m <= result && result < 1600m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 16.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (1600m <= result && result < 3200m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 32.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (3200m <= result && result < 6400m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 64.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (6400m <= result && result <= 10000m)
        {
            // The top bucket includes exactly 10000%. For maxValue 32767 it gives denominator
            // round(32768 / 128) = 256 and numerator 25600.
            denominator = (long)Math.Round((maxValue + 1.0) / 128.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (decimal.Zero > result && result > -100m)
        {
            denominator = (long)Math.Round(maxValue);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (-100m >= result && result > -200m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 2.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (-200m >= result && result > -400m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 4.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (-400m >= result && result > -800m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 8.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (-800m >= result && result > -1600m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 16.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (-1600m >= result && result > -3200m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 32.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (-3200m >= result && result > -6400m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 64.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else if (-6400m >= result && result >= -10000m)
        {
            denominator = (long)Math.Round((maxValue + 1.0) / 128.0);
            numerator = (long)Math.Round((decimal)denominator * result / 100m);
        }
        else
        {
            // Anything beyond ±10000% is rejected. The error text is set, the guard is released,
            // and the text is rewritten from the previous PercentageValue.
            ErrorDecorationInformation.ErrorText = "Values outside of supported range [-10000%..10000%]";
            IsUpdateInProgress = false;
            UpdatePercentageValueString();
            return;
        }

        // Stores the parsed percentage as typed, not a value recomputed from the rounded pair.
        PercentageValue = result;
        numeratorDeviceParameter.Value = numerator;
        denominatorDeviceParameter.Value = denominator;
        // Tells the error decoration service which half of the pair the next write belongs to. It
        // is switched to the denominator label before the second write.
        DeviceParameterErrorDecorationService.CurrentContext = "LabeledDeviceParameterFactorControl.Numerator";
        // When the connection type is its default value, nothing is written and the guard is
        // released at once. The new values then exist only in the parameter objects.
        if (numeratorDeviceParameter.DeviceShell.DeviceConnectionType != default(DeviceConnectionType))
        {
            // The denominator is written only from inside a callback passed to the numerator
            // write, so the two writes run one after the other. The other delegate passed here,
            // and the one passed to the denominator write, release IsUpdateInProgress. Until one
            // of them runs, edits and device Value echoes are ignored.
            numeratorDeviceParameter.DeviceShell.Write(numeratorDeviceParameter,
                numeratorDeviceParameter.ToByteArray(numerator), writeShadowParameter: true, handlePreConditions: true,
                readInfluencedDeviceParameter: true, addCommunicationLogEntry: true,
                readAfterFailedWrite: true, null, delegate
                {
                    DeviceParameterErrorDecorationService.CurrentContext =
                        "LabeledDeviceParameterFactorControl.Denominator";
                    if (denominatorDeviceParameter.DeviceShell.DeviceConnectionType != default(DeviceConnectionType))
                    {
                        denominatorDeviceParameter.DeviceShell.Write(
                            denominatorDeviceParameter,
                            denominatorDeviceParameter.ToByteArray(denominator), writeShadowParameter: true,
                            handlePreConditions: true, readInfluencedDeviceParameter: true,
                            addCommunicationLogEntry: true, readAfterFailedWrite: true,
                            delegate { IsUpdateInProgress = false; }, null, null, null, forceUpdateCommunicationLog: false,
                            useParentBlockParameter: true);
                    }
                    else
                    {
                        IsUpdateInProgress = false;
                    }
                }, delegate { IsUpdateInProgress = false; }, null, forceUpdateCommunicationLog: false,
                useParentBlockParameter: true);
        }
        else
        {
            IsUpdateInProgress = false;
        }
    }

    /// <summary>
    /// Uses the same bucketing as the integer overload, but in doubles and with a fixed base
    /// denominator of 32768 instead of the numerator's MaxValue.
    /// </summary>
    private void UpdateFromPercentageValueString(DoubleDeviceParameter numeratorDeviceParameter,
        DoubleDeviceParameter denominatorDeviceParameter)
    {
        base.Tag = Guid.NewGuid().ToString();
        if (IsUpdateInProgress || numeratorDeviceParameter == null || denominatorDeviceParameter == null)
        {
            return;
        }

        LocalizationEnvironment currentEnvironment = LocalizationEnvironment.CurrentEnvironment;
        if (!decimal.TryParse(PercentageValueString, NumberStyles.Float,
                currentEnvironment.CurrentLocalizationCulture, out var result))
        {
            RefreshPercentageValueString();
            return;
        }

        // The bucket tests and the arithmetic use the double form of the parsed decimal.
        double percentage = (double)result;
        IsUpdateInProgress = true;
        double denominator;
        double numerator;
        double maxDenominator = 32768.0;
        // For example, 50% gives 32768 and 16384. 150% gives round(16384.5) = 16384, since halves
        // go to even, and numerator 24576. 250% gives round(8192.25) = 8192 and 20480.
        if (0.0 <= percentage && percentage < 100.0)
        {
            denominator = Math.Round(maxDenominator);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (100.0 <= percentage && percentage < 200.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 2.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (200.0 <= percentage && percentage < 400.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 4.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (400.0 <= percentage && percentage < 800.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 8.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (800.0 <= percentage && percentage < 1600.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 16.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (1600.0 <= percentage && percentage < 3200.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 32.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (3200.0 <= percentage && percentage < 6400.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 64.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (6400.0 <= percentage && percentage <= 10000.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 128.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (0.0 > percentage && percentage > -100.0)
        {
            denominator = Math.Round(maxDenominator);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (-100.0 >= percentage && percentage > -200.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 2.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (-200.0 >= percentage && percentage > -400.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 4.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (-400.0 >= percentage && percentage > -800.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 8.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (-800.0 >= percentage && percentage > -1600.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 16.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (-1600.0 >= percentage && percentage > -3200.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 32.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (-3200.0 >= percentage && percentage > -6400.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 64.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else if (-6400.0 >= percentage && percentage >= -10000.0)
        {
            denominator = Math.Round((maxDenominator + 1.0) / 128.0);
            numerator = Math.Round(denominator * percentage / 100.0);
        }
        else
        {
            ErrorDecorationInformation.ErrorText = "Values outside of supported range [-10000%..10000%]";
            IsUpdateInProgress = false;
            UpdatePercentageValueString();
            return;
        }

        // PercentageValue is set from the double converted back to decimal, so its last digits can
        // differ from what was typed.
        PercentageValue = (decimal)percentage;
        numeratorDeviceParameter.Value = numerator;
        denominatorDeviceParameter.Value = denominator;
        DeviceParameterErrorDecorationService.CurrentContext = "LabeledDeviceParameterFactorControl.Numerator";
        if (numeratorDeviceParameter.DeviceShell.DeviceConnectionType != default(DeviceConnectionType))
        {
            numeratorDeviceParameter.DeviceShell.Write(numeratorDeviceParameter,
                numeratorDeviceParameter.ToByteArray(numerator), writeShadowParameter: true, handlePreConditions: true,
                readInfluencedDeviceParameter: true, addCommunicationLogEntry: true,
                readAfterFailedWrite: true, null, delegate
                {
                    DeviceParameterErrorDecorationService.CurrentContext =
                        "LabeledDeviceParameterFactorControl.Denominator";
                    if (denominatorDeviceParameter.DeviceShell.DeviceConnectionType != default(DeviceConnectionType))
                    {
                        denominatorDeviceParameter.DeviceShell.Write(
                            denominatorDeviceParameter,
                            denominatorDeviceParameter.ToByteArray(denominator), writeShadowParameter: true,
                            handlePreConditions: true, readInfluencedDeviceParameter: true,
                            addCommunicationLogEntry: true, readAfterFailedWrite: true,
                            delegate { IsUpdateInProgress = false; }, null, null, null, forceUpdateCommunicationLog: false,
                            useParentBlockParameter: true);
                    }
                    else
                    {
                        IsUpdateInProgress = false;
                    }
                }, delegate { IsUpdateInProgress = false; }, null, forceUpdateCommunicationLog: false,
                useParentBlockParameter: true);
        }
        else
        {
            IsUpdateInProgress = false;
        }
    }

    /// <summary>
    /// Computes PercentageValue as round(100 × numerator / denominator, 2) in decimal from the two
    /// NumericValues, then formats the text. For example, 16384 / 32767 gives 50.0015… and so
    /// 50.00. Any exception, such as division by a zero denominator, sets the percentage to 0.
    /// </summary>
    private void UpdateFromDeviceParameter()
    {
        NumericDeviceParameter? numeratorParameter = NumeratorDeviceParameter as NumericDeviceParameter;
        NumericDeviceParameter? denominatorParameter = DenominatorDeviceParameter as NumericDeviceParameter;
        // Skipped while the control is writing, so echoes of its own writes do not overwrite the
        // typed value. Also skipped when either parameter is missing or not numeric.
        if (IsUpdateInProgress || numeratorParameter == null || denominatorParameter == null)
        {
            return;
        }

        IsUpdateInProgress = true;
        try
        {
            PercentageValue = Math.Round(100m * numeratorParameter.NumericValue /
                                         denominatorParameter.NumericValue, 2);
        }
        catch
        {
            PercentageValue = 0m;
        }

        // Runs with the guard still set, so the text change it causes is not parsed and written
        // back to the device.
        UpdatePercentageValueString();
        IsUpdateInProgress = false;
    }
}
