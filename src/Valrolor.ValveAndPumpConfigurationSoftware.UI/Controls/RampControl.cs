/*
 * Defines a templated WPF control that only carries ramp settings for its theme template to show:
 * thirteen dependency properties, each holding an IntegerDeviceParameter, plus two fixed numbers.
 * One property holds the ramp type. The other twelve come as value/prefix pairs for acceleration
 * and deceleration: once shared, and once each for the positive and the negative direction. Their
 * declared order matches the thirteen inputs RampLinePathDataConverter reads, type first and then
 * each value before its prefix. The static constructor points WPF at a default style keyed by this
 * type, so all visuals come from that style.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

/// <summary>
/// Nothing in this class reads, validates or writes the device parameters it holds; it only stores
/// references to them.
/// </summary>
public class RampControl : Control
{
    static RampControl()
    {
        // Overriding DefaultStyleKey makes WPF look for a theme style written for RampControl
        // rather than one for a base type; if no such style exists, no template is applied and
        // nothing is drawn.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(RampControl), new FrameworkPropertyMetadata(typeof(RampControl)));
    }

    /// <summary>
    /// Registered with PropertyMetadata, while the other twelve use UIPropertyMetadata. All
    /// thirteen default to null, so anything using them must cope with an unset parameter until a
    /// binding supplies one.
    /// </summary>
    public static readonly DependencyProperty TypeParameterProperty = DependencyProperty.Register(nameof(TypeParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new PropertyMetadata(null));
    /// <summary>
    /// The shared acceleration and deceleration pairs. Each amount is split into a value property
    /// and a separate prefix property, so the two must be read together to get one setting.
    /// </summary>
    public static readonly DependencyProperty AccelerationValueParameterProperty = DependencyProperty.Register(nameof(AccelerationValueParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty AccelerationPrefixParameterProperty = DependencyProperty.Register(nameof(AccelerationPrefixParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty DecelerationValueParameterProperty = DependencyProperty.Register(nameof(DecelerationValueParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty DecelerationPrefixParameterProperty = DependencyProperty.Register(nameof(DecelerationPrefixParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    /// <summary>
    /// Acceleration and deceleration pairs for the positive direction, laid out like the shared
    /// pairs above.
    /// </summary>
    public static readonly DependencyProperty PositiveAccelerationValueParameterProperty = DependencyProperty.Register(nameof(PositiveAccelerationValueParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty PositiveAccelerationPrefixParameterProperty = DependencyProperty.Register(nameof(PositiveAccelerationPrefixParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty PositiveDecelerationValueParameterProperty = DependencyProperty.Register(nameof(PositiveDecelerationValueParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty PositiveDecelerationPrefixParameterProperty = DependencyProperty.Register(nameof(PositiveDecelerationPrefixParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    /// <summary>
    /// Pairs for the negative direction, again as value then prefix.
    /// </summary>
    public static readonly DependencyProperty NegativeAccelerationValueParameterProperty = DependencyProperty.Register(nameof(NegativeAccelerationValueParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty NegativeAccelerationPrefixParameterProperty = DependencyProperty.Register(nameof(NegativeAccelerationPrefixParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty NegativeDecelerationValueParameterProperty = DependencyProperty.Register(nameof(NegativeDecelerationValueParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty NegativeDecelerationPrefixParameterProperty = DependencyProperty.Register(nameof(NegativeDecelerationPrefixParameter), typeof(IntegerDeviceParameter), typeof(RampControl), new UIPropertyMetadata(null));

    /// <summary>
    /// Like every wrapper below, this only forwards to GetValue and SetValue. WPF bindings and
    /// styles set the dependency property directly without calling this setter, so logic added here
    /// would not run for them.
    /// </summary>
    public IntegerDeviceParameter TypeParameter
    {
        get => (IntegerDeviceParameter)GetValue(TypeParameterProperty);
        set => SetValue(TypeParameterProperty, value);
    }
    public IntegerDeviceParameter AccelerationValueParameter
    {
        get => (IntegerDeviceParameter)GetValue(AccelerationValueParameterProperty);
        set => SetValue(AccelerationValueParameterProperty, value);
    }
    public IntegerDeviceParameter AccelerationPrefixParameter
    {
        get => (IntegerDeviceParameter)GetValue(AccelerationPrefixParameterProperty);
        set => SetValue(AccelerationPrefixParameterProperty, value);
    }
    public IntegerDeviceParameter DecelerationValueParameter
    {
        get => (IntegerDeviceParameter)GetValue(DecelerationValueParameterProperty);
        set => SetValue(DecelerationValueParameterProperty, value);
    }
    public IntegerDeviceParameter DecelerationPrefixParameter
    {
        get => (IntegerDeviceParameter)GetValue(DecelerationPrefixParameterProperty);
        set => SetValue(DecelerationPrefixParameterProperty, value);
    }
    public IntegerDeviceParameter PositiveAccelerationValueParameter
    {
        get => (IntegerDeviceParameter)GetValue(PositiveAccelerationValueParameterProperty);
        set => SetValue(PositiveAccelerationValueParameterProperty, value);
    }
    public IntegerDeviceParameter PositiveAccelerationPrefixParameter
    {
        get => (IntegerDeviceParameter)GetValue(PositiveAccelerationPrefixParameterProperty);
        set => SetValue(PositiveAccelerationPrefixParameterProperty, value);
    }
    public IntegerDeviceParameter PositiveDecelerationValueParameter
    {
        get => (IntegerDeviceParameter)GetValue(PositiveDecelerationValueParameterProperty);
        set => SetValue(PositiveDecelerationValueParameterProperty, value);
    }
    public IntegerDeviceParameter PositiveDecelerationPrefixParameter
    {
        get => (IntegerDeviceParameter)GetValue(PositiveDecelerationPrefixParameterProperty);
        set => SetValue(PositiveDecelerationPrefixParameterProperty, value);
    }
    public IntegerDeviceParameter NegativeAccelerationValueParameter
    {
        get => (IntegerDeviceParameter)GetValue(NegativeAccelerationValueParameterProperty);
        set => SetValue(NegativeAccelerationValueParameterProperty, value);
    }
    public IntegerDeviceParameter NegativeAccelerationPrefixParameter
    {
        get => (IntegerDeviceParameter)GetValue(NegativeAccelerationPrefixParameterProperty);
        set => SetValue(NegativeAccelerationPrefixParameterProperty, value);
    }
    public IntegerDeviceParameter NegativeDecelerationValueParameter
    {
        get => (IntegerDeviceParameter)GetValue(NegativeDecelerationValueParameterProperty);
        set => SetValue(NegativeDecelerationValueParameterProperty, value);
    }
    public IntegerDeviceParameter NegativeDecelerationPrefixParameter
    {
        get => (IntegerDeviceParameter)GetValue(NegativeDecelerationPrefixParameterProperty);
        set => SetValue(NegativeDecelerationPrefixParameterProperty, value);
    }
    /// <summary>
    /// These are plain read-only CLR properties, not dependency properties. They always return 100
    /// and -100 and raise no change notification.
    /// </summary>
    public long HundredPercentValue { get => 100; }
    public long MinusHundredPercentValue { get => -100; }
}
