/*
 * A content control that stores five display settings as dependency properties and takes its
 * default style from its own type. The class has no logic that reads these values, so any effect
 * of Invisibility, VisibilityOfLabel, UseInternalNameAsLabel, HideIfEmpty or VisibleChildCounter
 * comes from the style, template or bindings that use them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
  public class LabeledDeviceParameterPanel : ContentControl
  {
    public LabeledDeviceParameterPanel()
    {
    }

    /// <summary>
    /// Defaults to Hidden. Nothing in this class applies it to the control's own Visibility.
    /// </summary>
    public Visibility Invisibility
    {
      get { return (Visibility)GetValue(InvisibilityProperty); }
      set { SetValue(InvisibilityProperty, value); }
    }

    public Visibility VisibilityOfLabel
    {
      get { return (Visibility)GetValue(VisibilityOfLabelProperty); }
      set { SetValue(VisibilityOfLabelProperty, value); }
    }

    public bool UseInternalNameAsLabel
    {
      get { return (bool)GetValue(UseInternalNameAsLabelProperty); }
      set { SetValue(UseInternalNameAsLabelProperty, value); }
    }

    public bool HideIfEmpty
    {
      get { return (bool)GetValue(HideIfEmptyProperty); }
      set { SetValue(HideIfEmptyProperty, value); }
    }

    /// <summary>
    /// A plain integer that defaults to 0. It has no validation or coercion, so any value,
    /// including a negative one, is stored as given.
    /// </summary>
    public int VisibleChildCounter
    {
      get { return (int)GetValue(VisibleChildCounterProperty); }
      set { SetValue(VisibleChildCounterProperty, value); }
    }

    /// <summary>
    /// Runs once, before the first instance is created or a static member is used. That way the
    /// static property fields below are assigned before any wrapper passes them to GetValue or
    /// SetValue, even though they are declared after this constructor.
    /// </summary>
    static LabeledDeviceParameterPanel()
    {
      InvisibilityProperty = DependencyProperty.Register(
        "Invisibility",
        typeof(Visibility), typeof(LabeledDeviceParameterPanel),
        new PropertyMetadata(Visibility.Hidden));
      VisibilityOfLabelProperty = DependencyProperty.Register(
        "VisibilityOfLabel",
        typeof(Visibility), typeof(LabeledDeviceParameterPanel),
        new PropertyMetadata(Visibility.Visible));
      UseInternalNameAsLabelProperty = DependencyProperty.Register(
        "UseInternalNameAsLabel",
        typeof(bool), typeof(LabeledDeviceParameterPanel),
        new PropertyMetadata(false));
      HideIfEmptyProperty = DependencyProperty.Register(
        "HideIfEmpty",
        typeof(bool), typeof(LabeledDeviceParameterPanel),
        new PropertyMetadata(false));
      VisibleChildCounterProperty = DependencyProperty.Register(
        "VisibleChildCounter",
        typeof(int), typeof(LabeledDeviceParameterPanel),
        new PropertyMetadata(0));

      // Without this override the control would keep ContentControl's style key and never pick up
      // a style keyed by this type. The assembly's ThemeInfo sends generic theme lookup to this
      // assembly.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledDeviceParameterPanel),
                                                                new FrameworkPropertyMetadata(
                                                                  typeof(LabeledDeviceParameterPanel)));
    }

    public static readonly DependencyProperty InvisibilityProperty;
    public static readonly DependencyProperty VisibilityOfLabelProperty;
    public static readonly DependencyProperty UseInternalNameAsLabelProperty;
    public static readonly DependencyProperty HideIfEmptyProperty;
    public static readonly DependencyProperty VisibleChildCounterProperty;
  }
}
