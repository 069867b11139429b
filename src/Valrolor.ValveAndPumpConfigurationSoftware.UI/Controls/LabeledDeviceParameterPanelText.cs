/*
 * A templated text element that is visible only while at least one of its named device parameters
 * is readable or writable; otherwise it takes the Invisibility value. Names in InternalNames are
 * resolved against the DeviceParameterList in DataContext. Resolution runs again on a DataContext
 * change, a names change, or DeviceModelState becoming Initialized. Each pass moves the
 * PropertyChanged subscriptions to the newly found parameters and queues a visibility check on the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
  public class LabeledDeviceParameterPanelText : Control
  {
    public LabeledDeviceParameterPanelText()
    {
      // A new DataContext can mean a different parameter list, so the names are resolved again
      // against it.
      DataContextChanged += (s, a) => { updateAssignedDeviceParameter(); };
    }

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    /// <summary>
    /// Holds comma-separated names that are trimmed, with empty entries skipped and unknown names
    /// ignored. For example, " X ,Y" resolves "X" and "Y".
    /// </summary>
    public string InternalNames
    {
      get { return (string)GetValue(InternalNamesProperty); }
      set { SetValue(InternalNamesProperty, value); }
    }

    public DeviceModelState? DeviceModelState
    {
      get { return (DeviceModelState?)GetValue(DeviceModelStateProperty); }
      set { SetValue(DeviceModelStateProperty, value); }
    }

    /// <summary>
    /// The visibility applied when none of the parameters is accessible. It defaults to Hidden,
    /// which keeps the layout space; Collapsed would remove it.
    /// </summary>
    public Visibility Invisibility
    {
      get { return (Visibility)GetValue(InvisibilityProperty); }
      set { SetValue(InvisibilityProperty, value); }
    }

    static LabeledDeviceParameterPanelText()
    {
      TextProperty = DependencyProperty.Register(
        "Text",
        typeof(string), typeof(LabeledDeviceParameterPanelText),
        new PropertyMetadata(null));
      InternalNamesProperty = DependencyProperty.Register(
        "InternalNames",
        typeof(string), typeof(LabeledDeviceParameterPanelText),
        new PropertyMetadata(null, (s, a) => { (s as LabeledDeviceParameterPanelText)
                                                 ?.handleInternalDeviceParameterNamesChanged(a); }));
      DeviceModelStateProperty = DependencyProperty.Register(
        "DeviceModelState",
        typeof(DeviceModelState?), typeof(LabeledDeviceParameterPanelText),
        new PropertyMetadata(null, (s, a) => {
                                     // Only the change to Initialized resolves the names again; other
                                     // states keep the current parameters and subscriptions.
                                     if ((s as LabeledDeviceParameterPanelText)?.DeviceModelState ==
                                         Devices.DeviceModelState.Initialized)
                                       (s as LabeledDeviceParameterPanelText)
                                         ?.updateAssignedDeviceParameter();
                                   }));
      InvisibilityProperty = DependencyProperty.Register(
        "Invisibility",
        typeof(Visibility), typeof(LabeledDeviceParameterPanelText),
        new PropertyMetadata(Visibility.Hidden));

      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledDeviceParameterPanelText),
                                                                new FrameworkPropertyMetadata(
                                                                  typeof(LabeledDeviceParameterPanelText)));
    }

    /// <summary>
    /// Tracks both the resolved parameters and which of them are subscribed. An empty list leads to
    /// Invisibility.
    /// </summary>
    private List<DeviceParameter> AssignedDeviceParameter { get; } = new List<DeviceParameter>();

    private DeviceParameterList DeviceParameterList => DataContext as DeviceParameterList;

    private void handleInternalDeviceParameterNamesChanged(DependencyPropertyChangedEventArgs args)
    {
      updateAssignedDeviceParameter();
    }

    private void updateAssignedDeviceParameter()
    {
      // Handlers are detached before Clear so that old parameters stop calling into this control.
      AssignedDeviceParameter.ForEach(p => { p.PropertyChanged -= onDeviceParameterPropertyChanged; });
      AssignedDeviceParameter.Clear();
      // If DataContext is not a DeviceParameterList, every Find is skipped and the list stays
      // empty.
      AssignedDeviceParameter.AddRange((InternalNames ?? "").Split(new[] { ',' },
                                                                   StringSplitOptions.RemoveEmptyEntries)
        .Select(x => DeviceParameterList?.Find(x.Trim())).Where(x => x != null));
      AssignedDeviceParameter.ForEach(p => { p.PropertyChanged += onDeviceParameterPropertyChanged; });

      // This runs even when nothing was found, so an emptied list hides the control.
      updateVisibility();
    }

    private void onDeviceParameterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
      if (args.PropertyName == "IsReadable" || args.PropertyName == "IsWritable")
        updateVisibility();
    }

    private void updateVisibility()
    {
      // The check is queued on the control's dispatcher so that Visibility is set on the control's
      // thread. It reads the list as it is when the queued call runs.
      Dispatcher.BeginInvoke(() =>
      {
        var shouldBeShown = AssignedDeviceParameter.Any(x => x.IsReadable || x.IsWritable);
        // For example, if no parameter is readable or writable and Invisibility is Collapsed, the
        // control collapses. As soon as one parameter becomes readable, the next queued check sets
        // it to Visible.
        Visibility = shouldBeShown ? Visibility.Visible : Invisibility;
      });
    }

    public static readonly DependencyProperty TextProperty;
    public static readonly DependencyProperty InternalNamesProperty;
    public static readonly DependencyProperty DeviceModelStateProperty;
    public static readonly DependencyProperty InvisibilityProperty;
  }
}
