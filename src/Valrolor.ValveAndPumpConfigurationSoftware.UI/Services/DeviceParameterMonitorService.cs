using System.Collections.Generic;
using System.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Services
{
  /// <summary>
  /// Service for adding monitor items or device parameters to the device parameter monitor.
  /// </summary>
  public class DeviceParameterMonitorService : DependencyObject
  {
    /// <summary>
    /// Gets the <see cref="IDeviceParameterMonitorItem"/> of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to get the <see cref="IDeviceParameterMonitorItem"/> from.</param>
    /// <returns>The <see cref="IDeviceParameterMonitorItem"/> of the <paramref name="obj"/>.</returns>
    public static IDeviceParameterMonitorItem GetDeviceParameterMonitorItem(DependencyObject obj)
    {
      return (IDeviceParameterMonitorItem)obj.GetValue(DeviceParameterMonitorItemProperty);
    }
    /// <summary>
    /// Sets the <see cref="IDeviceParameterMonitorItem"/> of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to set the <see cref="IDeviceParameterMonitorItem"/> to.</param>
    /// <param name="value">The <see cref="IDeviceParameterMonitorItem"/>.</param>
    public static void SetDeviceParameterMonitorItem(DependencyObject obj, IDeviceParameterMonitorItem value)
    {
      obj.SetValue(DeviceParameterMonitorItemProperty, value);
    }
    /// <summary>
    /// Registers a <see cref="IDeviceParameterMonitorItem"/> for an <see cref="DependencyObject"/>.
    /// </summary>
    public static readonly DependencyProperty DeviceParameterMonitorItemProperty =
        DependencyProperty.RegisterAttached("DeviceParameterMonitorItem", typeof(IDeviceParameterMonitorItem), typeof(DeviceParameterMonitorService), new UIPropertyMetadata(null, onDeviceParameterMonitorItemChanged));
    /// <summary>
    /// Reference count for visible items (basically a stack).
    /// </summary>
    private static readonly Dictionary<IDeviceParameterMonitorItem, int> _visibleItemReferenceCounter = new();

    /// <summary>
    /// Gets the <see cref="DeviceParameter"/> of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to get the <see cref="DeviceParameter"/> from.</param>
    /// <returns>The <see cref="DeviceParameter"/> of the <paramref name="obj"/>.</returns>
    public static DeviceParameter GetDeviceParameter(DependencyObject obj)
    {
      return (DeviceParameter)obj.GetValue(DeviceParameterProperty);
    }
    /// <summary>
    /// Sets the <see cref="DeviceParameter"/> of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to set the <see cref="DeviceParameter"/> to.</param>
    /// <param name="value">The <see cref="DeviceParameter"/>.</param>
    public static void SetDeviceParameter(DependencyObject obj, DeviceParameter value)
    {
      obj.SetValue(DeviceParameterProperty, value);
    }
    /// <summary>
    /// Registers a <see cref="DeviceParameter"/> for an <see cref="DependencyObject"/>.
    /// </summary>
    public static readonly DependencyProperty DeviceParameterProperty =
        DependencyProperty.RegisterAttached("DeviceParameter", typeof(DeviceParameter), typeof(DeviceParameterMonitorService), new PropertyMetadata(null, onDeviceParameterChanged));
    /// <summary>
    /// Reference count for visible parameter (basically a stack).
    /// </summary>
    private static readonly Dictionary<DeviceParameter, int> _visibleDeviceParameterReferenceCounter = new();

    /// <summary>
    /// Adds or removes <see cref="IDeviceParameterMonitorItem"/> to/from the <see cref="DeviceParameterMonitor"/>.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The event arguments.</param>
    private static void onDeviceParameterMonitorItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      // Both counters keep one rule: the count for a key equals the number of visible elements
      // that currently reference it. Example: two visible elements share a parameter, so the count
      // is 2. Hiding one gives 1 and the parameter stays monitored. Hiding the other gives 0, and
      // it is removed from the monitor.
      if (sender is FrameworkElement sourceElement)
      {
        if (args.OldValue is IDeviceParameterMonitorItem oldItem)
        {
          if (GetDeviceParameter(sourceElement) == null)
          {
            sourceElement.IsVisibleChanged -= frameworkElement_IsVisibleChanged;
          }

          // A hidden element was never counted, so its old item is released only while the element
          // is visible.
          if (sourceElement.IsVisible)
          {
            // A zero entry is created first so the decrement never hits a missing key.
            ensureCounterList(oldItem);
            _visibleItemReferenceCounter[oldItem]--;

            if (_visibleItemReferenceCounter[oldItem] == 0)
            {
              DeviceParameterMonitor.Current.Remove(oldItem);
            }
          }
        }

        if (args.NewValue is IDeviceParameterMonitorItem newItem)
        {
          sourceElement.IsVisibleChanged -= frameworkElement_IsVisibleChanged;
          sourceElement.IsVisibleChanged += frameworkElement_IsVisibleChanged;

          // A hidden element is not counted now. The visibility handler counts it once it becomes
          // visible.
          if (sourceElement.IsVisible)
          {
            ensureCounterList(newItem);
            _visibleItemReferenceCounter[newItem]++;
            DeviceParameterMonitor.Current.Add(newItem);
          }
        }
      }
    }
    /// <summary>
    /// Adds or removes <see cref="DeviceParameter"/> to/from the <see cref="DeviceParameterMonitor"/>.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The event arguments.</param>
    private static void onDeviceParameterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      if (sender is FrameworkElement sourceElement)
      {
        if (args.OldValue is DeviceParameter oldParameter)
        {
          if (GetDeviceParameterMonitorItem(sourceElement) == null)
          {
            sourceElement.IsVisibleChanged -= frameworkElement_IsVisibleChanged;
          }

          // Same rule as for monitor items: only a visible element was counted, so only then is
          // the old parameter released.
          if (sourceElement.IsVisible)
          {
            ensureCounterList(oldParameter);
            _visibleDeviceParameterReferenceCounter[oldParameter]--;

            if (_visibleDeviceParameterReferenceCounter[oldParameter] == 0)
            {
              DeviceParameterMonitor.Current.Remove(oldParameter);
            }
          }
        }

        if (args.NewValue is DeviceParameter newParameter)
        {
          sourceElement.IsVisibleChanged -= frameworkElement_IsVisibleChanged;
          sourceElement.IsVisibleChanged += frameworkElement_IsVisibleChanged;

          if (sourceElement.IsVisible)
          {
            ensureCounterList(newParameter);
            _visibleDeviceParameterReferenceCounter[newParameter]++;
            DeviceParameterMonitor.Current.Add(newParameter);
          }
        }
      }
    }
    /// <summary>
    /// Adds or removes <see cref="IDeviceParameterMonitorItem"/> or <see cref="DeviceParameter"/> to/from <see cref="DeviceParameterMonitor"/>.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The event arguments.</param>
    private static void frameworkElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
      // Runs for an element that has either attached property set. Each property is counted in its
      // own dictionary, and removal from the monitor happens only when that count drops to 0.
      if (sender is FrameworkElement element)
      {
        // IDeviceParameterMonitorItem
        IDeviceParameterMonitorItem item = GetDeviceParameterMonitorItem(element);

        if (item != null)
        {
          if (element.IsVisible)
          {
            ensureCounterList(item);
            _visibleItemReferenceCounter[item]++;
            DeviceParameterMonitor.Current.Add(item);
          }
          else
          {
            // The entry is created if missing so the decrement cannot throw. A count reaching 0
            // means this was the last visible reference.
            ensureCounterList(item);
            _visibleItemReferenceCounter[item]--;

            if (_visibleItemReferenceCounter[item] == 0)
            {
              DeviceParameterMonitor.Current.Remove(item);
            }
          }
        }

        // DeviceParameter
        DeviceParameter parameter = GetDeviceParameter(element);

        if (parameter != null)
        {
          if (element.IsVisible)
          {
            ensureCounterList(parameter);
            _visibleDeviceParameterReferenceCounter[parameter]++;
            DeviceParameterMonitor.Current.Add(parameter);
          }
          else
          {
            ensureCounterList(parameter);
            _visibleDeviceParameterReferenceCounter[parameter]--;

            if (_visibleDeviceParameterReferenceCounter[parameter] == 0)
            {
              DeviceParameterMonitor.Current.Remove(parameter);
            }
          }
        }
      }
    }
    /// <summary>
    /// Ensures that the counter list has an entry for the passed in item.
    /// </summary>
    /// <param name="item">The item.</param>
    private static void ensureCounterList(IDeviceParameterMonitorItem item)
    {
      // Entries start at 0 and stay in the dictionary after their count returns to 0.
      if (!_visibleItemReferenceCounter.ContainsKey(item))
      {
        _visibleItemReferenceCounter.Add(item, 0);
      }
    }
    /// <summary>
    /// Ensures that the counter list has an entry for the passed in item.
    /// </summary>
    /// <param name="deviceParameter">The device parameter.</param>
    private static void ensureCounterList(DeviceParameter deviceParameter)
    {
      if (!_visibleDeviceParameterReferenceCounter.ContainsKey(deviceParameter))
      {
        _visibleDeviceParameterReferenceCounter.Add(deviceParameter, 0);
      }
    }
  }
}
