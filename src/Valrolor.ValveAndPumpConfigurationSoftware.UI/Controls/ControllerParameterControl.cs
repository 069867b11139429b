/*
 * Declares a WPF ContentControl that carries the data for one parameter block. This covers a
 * headline, a parameter type, three DeviceParameter slots, input and output connection
 * collections, zoom, configurable and checked flags, and a tool tip object. It has no behavior of
 * its own: the static constructor registers the properties and selects the default style keyed to
 * this type, and that style decides how content and properties are drawn. The instance constructor
 * gives each control its own pair of connection collections, so items added on one control do not
 * appear on another.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class ControllerParameterControl : ContentControl
    {
        public static readonly DependencyProperty HeadlineProperty;
        public static readonly DependencyProperty TypeProperty;
        /// <summary>
        /// The connection properties are registered with a null default, and the per-instance
        /// collections come from the constructor. A collection placed in the metadata would be one
        /// object shared by every instance.
        /// </summary>
        public static readonly DependencyProperty InputConnectionsProperty;
        public static readonly DependencyProperty OutputConnectionsProperty;
        public static readonly DependencyProperty FirstDeviceParameterProperty;
        public static readonly DependencyProperty SecondDeviceParameterProperty;
        public static readonly DependencyProperty ThirdDeviceParameterProperty;
        public static readonly DependencyProperty IsZoomEnabledProperty;
        public static readonly DependencyProperty IsConfigurableProperty;
        public static readonly DependencyProperty IsCheckedProperty;
        public static readonly DependencyProperty ConfigurationToolTipProperty;

        static ControllerParameterControl()
        {
            HeadlineProperty = DependencyProperty.Register("Headline", typeof(string), typeof(ControllerParameterControl), new UIPropertyMetadata(string.Empty));
            // Type starts as None until it is set.
            TypeProperty = DependencyProperty.Register("Type", typeof(ControllerParameterType), typeof(ControllerParameterControl), new UIPropertyMetadata(ControllerParameterType.None));
            InputConnectionsProperty = DependencyProperty.Register("InputConnections", typeof(NotifyChangeCollection<object>), typeof(ControllerParameterControl), new UIPropertyMetadata(null));
            OutputConnectionsProperty = DependencyProperty.Register("OutputConnections", typeof(NotifyChangeCollection<object>), typeof(ControllerParameterControl), new UIPropertyMetadata(null));
            // The three device parameter slots start as null and are independent, so a template
            // reading them must cope with any of them being unset.
            FirstDeviceParameterProperty = DependencyProperty.Register("FirstDeviceParameter", typeof(DeviceParameter), typeof(ControllerParameterControl), new UIPropertyMetadata(null));
            SecondDeviceParameterProperty = DependencyProperty.Register("SecondDeviceParameter", typeof(DeviceParameter), typeof(ControllerParameterControl), new UIPropertyMetadata(null));
            ThirdDeviceParameterProperty = DependencyProperty.Register("ThirdDeviceParameter", typeof(DeviceParameter), typeof(ControllerParameterControl), new UIPropertyMetadata(null));
            // IsZoomEnabled is the only flag that starts true; IsConfigurable and IsChecked start
            // false.
            IsZoomEnabledProperty = DependencyProperty.Register("IsZoomEnabled", typeof(bool), typeof(ControllerParameterControl), new PropertyMetadata(true));
            IsConfigurableProperty = DependencyProperty.Register("IsConfigurable", typeof(bool), typeof(ControllerParameterControl), new PropertyMetadata(false));
            IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ControllerParameterControl), new PropertyMetadata(false));
            // ConfigurationToolTip is typed as object, so it accepts a string or an element to
            // display, and it starts as null.
            ConfigurationToolTipProperty = DependencyProperty.Register("ConfigurationToolTip", typeof(object), typeof(ControllerParameterControl), new PropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControllerParameterControl), new FrameworkPropertyMetadata(typeof(ControllerParameterControl)));
        }

        public ControllerParameterControl()
        {
            // Assigning here sets a local value, which outranks style setters for these two
            // properties. A binding or assignment from XAML still replaces the collection, and
            // nothing here carries items over from the old collection to the new one.
            InputConnections = new NotifyChangeCollection<object>();
            OutputConnections = new NotifyChangeCollection<object>();
        }

        public string Headline { get { return (string)GetValue(HeadlineProperty); } set { SetValue(HeadlineProperty, value); } }
        public ControllerParameterType Type { get { return (ControllerParameterType)GetValue(TypeProperty); } set { SetValue(TypeProperty, value); } }
        public NotifyChangeCollection<object> InputConnections { get { return (NotifyChangeCollection<object>)GetValue(InputConnectionsProperty); } set { SetValue(InputConnectionsProperty, value); } }
        public NotifyChangeCollection<object> OutputConnections { get { return (NotifyChangeCollection<object>)GetValue(OutputConnectionsProperty); } set { SetValue(OutputConnectionsProperty, value); } }
        public DeviceParameter FirstDeviceParameter { get { return (DeviceParameter)GetValue(FirstDeviceParameterProperty); } set { SetValue(FirstDeviceParameterProperty, value); } }
        public DeviceParameter SecondDeviceParameter { get { return (DeviceParameter)GetValue(SecondDeviceParameterProperty); } set { SetValue(SecondDeviceParameterProperty, value); } }
        public DeviceParameter ThirdDeviceParameter { get { return (DeviceParameter)GetValue(ThirdDeviceParameterProperty); } set { SetValue(ThirdDeviceParameterProperty, value); } }
        public bool IsZoomEnabled { get { return (bool)GetValue(IsZoomEnabledProperty); } set { SetValue(IsZoomEnabledProperty, value); } }
        public bool IsConfigurable { get { return (bool)GetValue(IsConfigurableProperty); } set { SetValue(IsConfigurableProperty, value); } }
        public bool IsChecked { get { return (bool)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public object ConfigurationToolTip { get { return GetValue(ConfigurationToolTipProperty); } set { SetValue(ConfigurationToolTipProperty, value); } }
    }
}
