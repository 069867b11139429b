/*
 * Supplies a templated control that lists selected device parameters by internal name, with
 * converters that resolve those names into parameters and wrap them for monitoring.
 * DeviceParameterListConverter looks up each name in a DeviceParameterList and keeps only
 * parameters found that can be read or written. DeviceParameterListMonitorItemConverter turns such
 * a list into a DeviceParameterListMonitorItem, which copies the non-null entries and presents
 * them through IDeviceParameterMonitorItem. DeviceParameterValueIncrementConverter maps increment
 * steps one-to-one between the device parameter enum and the text box enum in both directions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Interaction logic for Overview page in DeviceParameterTab
    /// </summary>
    public class DeviceParameterListControl : Control
    {
        #region Depencendy Properties

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(DeviceParameterListControl), new PropertyMetadata());
        /// <summary>
        /// Header displayed in front of the monitor item.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(DeviceParameterListControl.HeaderProperty); }
            set { SetValue(DeviceParameterListControl.HeaderProperty, value); }
        }

        public static readonly DependencyProperty DeviceShellProperty = DependencyProperty.Register("DeviceShell", typeof(DeviceShell), typeof(DeviceParameterListControl), new PropertyMetadata());
        public DeviceShell DeviceShell
        {
            get { return (DeviceShell)GetValue(DeviceParameterListControl.DeviceShellProperty); }
            set { SetValue(DeviceParameterListControl.DeviceShellProperty, value); }
        }

        /// <summary>
        /// The default list is created once at registration and shared by every control that
        /// doesn't assign its own list. The TypeConverter attribute lets XAML attribute text be
        /// turned into the list by StringListTypeConverter.
        /// </summary>
        public static readonly DependencyProperty InternalNamesProperty = DependencyProperty.Register("InternalNames", typeof(List<string>), typeof(DeviceParameterListControl), new PropertyMetadata(new List<string>()));
        [TypeConverter(typeof(StringListTypeConverter))]
        public List<string> InternalNames
        {
            get { return (List<string>)GetValue(DeviceParameterListControl.InternalNamesProperty); }
            set { SetValue(DeviceParameterListControl.InternalNamesProperty, value); }
        }

        public static readonly DependencyProperty MonitorInternalNamesProperty = DependencyProperty.Register("MonitorInternalNames", typeof(List<string>), typeof(DeviceParameterListControl), new PropertyMetadata(new List<string>()));
        [TypeConverter(typeof(StringListTypeConverter))]
        public List<string> MonitorInternalNames
        {
            get { return (List<string>)GetValue(DeviceParameterListControl.MonitorInternalNamesProperty); }
            set { SetValue(DeviceParameterListControl.MonitorInternalNamesProperty, value); }
        }

        /// <summary>
        /// Internal, so only code in this assembly can set the resolved parameter list.
        /// </summary>
        internal static readonly DependencyProperty DeviceParameterListProperty = DependencyProperty.Register("DeviceParameterList", typeof(List<DeviceParameter>), typeof(DeviceParameterListControl), new PropertyMetadata());
        internal List<DeviceParameter> DeviceParameterList
        {
            get { return (List<DeviceParameter>)GetValue(DeviceParameterListControl.DeviceParameterListProperty); }
            set { SetValue(DeviceParameterListControl.DeviceParameterListProperty, value); }
        }

        #endregion Depencendy Properties

        #region Constructors

        static DeviceParameterListControl()
        {
            // Points the default style key at this type so WPF looks up this control's own theme
            // template instead of the base Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeviceParameterListControl), new FrameworkPropertyMetadata(typeof(DeviceParameterListControl)));
        }

        #endregion Constructors
    }

    /// <summary>
    /// A converter to create a device parameter monitor item for the templated parent.
    /// </summary>
    public class DeviceParameterListConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a device parameter list plus name list into a device parameter list.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Needs at least two values: the parameter list first and the name list second. Any
            // other shape, including an unset binding, yields null.
            if (values.Length >= 2 && values[0] is DeviceParameterList && values[1] is IList<string>)
            {
                // Output follows the order of the names, and a repeated name yields the same
                // parameter twice. Example: names a, b, c where b isn't found and c is neither
                // readable nor writable gives a list holding only a.
                return (values[1] as IList<string>).Select(x =>
                {
                    return (values[0] as DeviceParameterList).Find(x);
                }).Where(x =>
                {
                    // Null from a failed Find is dropped first, so the readable and writable
                    // checks are only made on found parameters.
                    return x is not null && (x.IsReadable || x.IsWritable);
                }).ToList();
            }

            return null;
        }

        /// <summary>
        /// Conversion for targetType -> sourceType is not supported.
        /// </summary>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// An implementation of IDeviceParameterMonitorItem.
    /// </summary>
    class DeviceParameterListMonitorItem : IDeviceParameterMonitorItem
    {
        #region Data

        /// <summary>
        /// Filled once in the constructor; it is never replaced, so the same list object is
        /// returned to every caller.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        #endregion Data

        #region Constructors

        /// <summary>
        /// Creates an IDeviceParameterMonitorItem for the given device parameter list.
        /// </summary>
        internal DeviceParameterListMonitorItem(IList<DeviceParameter> deviceParameterList)
        {
            // A null input leaves the monitor list empty rather than throwing.
            if (deviceParameterList != null)
            {
                // Entries are copied, so adding to or removing from the source list afterwards
                // doesn't change what is monitored, and null entries are skipped.
                deviceParameterList.Where(x =>
                {
                    return x != null;
                }).ToList().ForEach(x =>
                {
                    _deviceParameterMonitorList.Add(x);
                });
            }
        }

        #endregion Constructors

        #region IDeviceParameterMonitorItem

        /// <summary>
        /// The paused flag is never ignored.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the internal list itself, so callers that modify it change this item's monitored
        /// parameters.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList
        {
            get { return _deviceParameterMonitorList; }
        }

        #endregion IDeviceParameterMonitorItem
    }

    /// <summary>
    /// A converter to create an IDeviceParameterMonitorItem from a list of DeviceParameter.
    /// </summary>
    [ValueConversion(typeof(List<DeviceParameter>), typeof(IDeviceParameterMonitorItem))]
    public class DeviceParameterListMonitorItemConverter : IValueConverter
    {
        /// <summary>
        /// Creates an IDeviceParameterMonitorItem for the given device parameter list.
        /// Converts from sourceType -> targetType.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each conversion creates a new monitor item, so a binding update produces a fresh
            // copy of the parameter list. Any value that isn't an IList of DeviceParameter gives
            // null.
            if (value is IList<DeviceParameter>)
            {
                return new DeviceParameterListMonitorItem(value as IList<DeviceParameter>);
            }

            return null;
        }

        /// <summary>
        /// Conversion for targetType -> sourceType is not supported.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Converter from Valrolor.ValveAndPumpConfigurationSoftware.DeviceParameterValueIncrement to ExtendedTextBoxIncrement.
    /// </summary>
    [ValueConversion(typeof(DeviceParameterValueIncrement), typeof(ExtendedTextBoxIncrement))]
    public class DeviceParameterValueIncrementConverter : IValueConverter
    {
        /// <summary>
        /// Converts from Valrolor.ValveAndPumpConfigurationSoftware.DeviceParameterValueIncrement to ExtendedTextBoxIncrement.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each member maps to the member of the same name; a value outside these seven, or one
            // of another type, falls through to null.
            if (value is DeviceParameterValueIncrement)
            {
                switch ((DeviceParameterValueIncrement)value)
                {
                    case DeviceParameterValueIncrement.I1000:
                        return ExtendedTextBoxIncrement.I1000;
                    case DeviceParameterValueIncrement.I100:
                        return ExtendedTextBoxIncrement.I100;
                    case DeviceParameterValueIncrement.I10:
                        return ExtendedTextBoxIncrement.I10;
                    case DeviceParameterValueIncrement.I1:
                        return ExtendedTextBoxIncrement.I1;
                    case DeviceParameterValueIncrement.D1:
                        return ExtendedTextBoxIncrement.D1;
                    case DeviceParameterValueIncrement.D01:
                        return ExtendedTextBoxIncrement.D01;
                    case DeviceParameterValueIncrement.D001:
                        return ExtendedTextBoxIncrement.D001;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts from ExtendedTextBoxIncrement to DeviceParameterValueIncrement.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The exact reverse of Convert, so a value converted there and back returns the member
            // it started from.
            if (value is ExtendedTextBoxIncrement)
            {
                switch ((ExtendedTextBoxIncrement)value)
                {
                    case ExtendedTextBoxIncrement.I1000:
                        return DeviceParameterValueIncrement.I1000;
                    case ExtendedTextBoxIncrement.I100:
                        return DeviceParameterValueIncrement.I100;
                    case ExtendedTextBoxIncrement.I10:
                        return DeviceParameterValueIncrement.I10;
                    case ExtendedTextBoxIncrement.I1:
                        return DeviceParameterValueIncrement.I1;
                    case ExtendedTextBoxIncrement.D1:
                        return DeviceParameterValueIncrement.D1;
                    case ExtendedTextBoxIncrement.D01:
                        return DeviceParameterValueIncrement.D01;
                    case ExtendedTextBoxIncrement.D001:
                        return DeviceParameterValueIncrement.D001;
                }
            }

            return null;
        }
    }
}
