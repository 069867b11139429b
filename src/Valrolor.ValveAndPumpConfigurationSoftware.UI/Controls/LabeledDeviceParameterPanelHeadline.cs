/*
 * A templated headline that shows, hides or grays itself depending on whether any of a set of
 * named device parameters is readable or writable. The names come from InternalNames and are
 * resolved against the DeviceParameterList found in DataContext. Resolution runs when DataContext
 * changes, when InternalNames changes, and when DeviceModelState becomes Initialized. Each
 * resolution drops the old subscriptions, looks up the parameters again and subscribes to their
 * PropertyChanged. Both resolution and IsReadable or IsWritable changes queue a visibility update
 * on the dispatcher. That update sets ShowGrayedout and Visibility, and ShowPlaceholder can keep
 * the control visible while it is grayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
  public class LabeledDeviceParameterPanelHeadline : Control
  {
    public LabeledDeviceParameterPanelHeadline()
    {
      // Parameters are looked up in DataContext, so a new context has to be resolved again.
      // Otherwise the control would keep watching parameters from the old list.
      DataContextChanged += (s, a) => { updateAssignedDeviceParameter(); };
    }

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    /// <summary>
    /// Holds comma-separated names. Each entry is trimmed, empty entries are skipped, and names
    /// that are not found are dropped. For example, "A, B,,C" looks up "A", "B" and "C"; if B is
    /// missing, two parameters remain.
    /// </summary>
    public string InternalNames
    {
      get { return (string)GetValue(InternalNamesProperty); }
      set { SetValue(InternalNamesProperty, value); }
    }

    /// <summary>
    /// The visibility used when no assigned parameter is readable or writable. The default Hidden
    /// keeps the control's layout space.
    /// </summary>
    public Visibility Invisibility
    {
      get { return (Visibility)GetValue(InvisibilityProperty); }
      set { SetValue(InvisibilityProperty, value); }
    }

    public DeviceModelState? DeviceModelState
    {
      get { return (DeviceModelState?)GetValue(DeviceModelStateProperty); }
      set { SetValue(DeviceModelStateProperty, value); }
    }

    /// <summary>
    /// When true, the control stays Visible even with nothing accessible, but ShowGrayedout still
    /// reports the state.
    /// </summary>
    public bool ShowPlaceholder
    {
      get { return (bool)GetValue(ShowPlaceholderProperty); }
      set { SetValue(ShowPlaceholderProperty, value); }
    }

    public bool ShowGrayedout
    {
      get { return (bool)GetValue(ShowGrayedoutProperty); }
      set { SetValue(ShowGrayedoutProperty, value); }
    }

    static LabeledDeviceParameterPanelHeadline()
    {
      TextProperty = DependencyProperty.Register(
        "Text",
        typeof(string), typeof(LabeledDeviceParameterPanelHeadline),
        new PropertyMetadata(null));
      InternalNamesProperty = DependencyProperty.Register(
        "InternalNames",
        typeof(string), typeof(LabeledDeviceParameterPanelHeadline),
        new PropertyMetadata(null, (s, a) => { (s as LabeledDeviceParameterPanelHeadline)
                                                  ?.handleInternalDeviceParameterNamesChanged(a); }));
      InvisibilityProperty = DependencyProperty.Register(
        "Invisibility",
        typeof(Visibility), typeof(LabeledDeviceParameterPanelHeadline),
        new PropertyMetadata(Visibility.Hidden));
      DeviceModelStateProperty = DependencyProperty.Register(
        "DeviceModelState",
        typeof(DeviceModelState?), typeof(LabeledDeviceParameterPanelHeadline),
        new PropertyMetadata(null, (s, a) => {
                                     // Names are resolved again only when the state becomes Initialized.
                                     // Other states leave the assigned list and its subscriptions
                                     // as they are.
                                     if ((s as LabeledDeviceParameterPanelHeadline)?.DeviceModelState ==
                                         Devices.DeviceModelState.Initialized)
                                       (s as LabeledDeviceParameterPanelHeadline)?.updateAssignedDeviceParameter();
                                   }));
      ShowPlaceholderProperty = DependencyProperty.Register(
        "ShowPlaceholder",
        typeof(bool), typeof(LabeledDeviceParameterPanelHeadline),
        new PropertyMetadata(false));
      ShowGrayedoutProperty = DependencyProperty.Register(
        "ShowGrayedout",
        typeof(bool), typeof(LabeledDeviceParameterPanelHeadline),
        new PropertyMetadata(false));

      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledDeviceParameterPanelHeadline),
                                                                new FrameworkPropertyMetadata(
                                                                  typeof(LabeledDeviceParameterPanelHeadline)));
    }

    /// <summary>
    /// This list is also the record of which parameters carry this control's handler. Handlers must
    /// be removed from exactly these parameters before the list is replaced.
    /// </summary>
    private List<DeviceParameter> AssignedDeviceParameter { get; } = new List<DeviceParameter>();

    /// <summary>
    /// Null when DataContext is not a DeviceParameterList. In that case every lookup yields null,
    /// and the list ends up empty.
    /// </summary>
    private DeviceParameterList DeviceParameterList => DataContext as DeviceParameterList;

    private void handleInternalDeviceParameterNamesChanged(DependencyPropertyChangedEventArgs args)
    {
      updateAssignedDeviceParameter();
    }

    private void updateAssignedDeviceParameter()
    {
      // The handlers are removed before Clear. Otherwise parameters that are no longer listed
      // would keep calling back into this control.
      AssignedDeviceParameter.ForEach(p => { p.PropertyChanged -= onDeviceParameterPropertyChanged; });
      AssignedDeviceParameter.Clear();
      // Null results are filtered out, so unknown names and a missing list both leave no entries
      // behind.
      AssignedDeviceParameter.AddRange((InternalNames ?? "").Split(new[] { ',' },
                                                                   StringSplitOptions.RemoveEmptyEntries)
        .Select(x => DeviceParameterList?.Find(x.Trim())).Where(x => x != null));
      AssignedDeviceParameter.ForEach(p => { p.PropertyChanged += onDeviceParameterPropertyChanged; });

      updateVisibility();
    }

    private void onDeviceParameterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
      // Only these two properties affect the outcome. Other property changes do not cause an
      // update.
      if (args.PropertyName == "IsReadable" || args.PropertyName == "IsWritable")
        updateVisibility();
    }

    private void updateVisibility()
    {
      // The work is queued on the control's dispatcher, so DependencyProperties are set on its
      // thread. The list is read when the queued call runs, not when the update was requested.
      Dispatcher.BeginInvoke(() =>
      {
        var shouldBeShown = AssignedDeviceParameter.Any(x => x.IsReadable || x.IsWritable);
        var visibility = shouldBeShown ? Visibility.Visible : Invisibility;

        // This compares the resulting visibility, not the parameters. For example, if nothing is
        // accessible and Invisibility is Hidden, ShowGrayedout becomes true and Visibility is
        // Hidden, or Visible with ShowPlaceholder. If Invisibility is set to Visible,
        // ShowGrayedout stays false.
        ShowGrayedout = visibility != Visibility.Visible;
        Visibility = ShowPlaceholder ? Visibility.Visible : visibility;
      });
    }

    public static readonly DependencyProperty TextProperty;
    public static readonly DependencyProperty InternalNamesProperty;
    public static readonly DependencyProperty InvisibilityProperty;
    public static readonly DependencyProperty DeviceModelStateProperty;
    public static readonly DependencyProperty ShowPlaceholderProperty;
    public static readonly DependencyProperty ShowGrayedoutProperty;
  }
}
