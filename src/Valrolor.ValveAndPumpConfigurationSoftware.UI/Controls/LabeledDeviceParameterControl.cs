using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Control for a device parameter with a label, which can be displayed at a defined position.
    /// </summary>
    public class LabeledDeviceParameterControl : Control
	{     
        #region Dependency Properties

        /// <summary>
        /// Name of the device parameter
        /// </summary>
        public static readonly DependencyProperty InternalNameProperty =
            DependencyProperty.Register("InternalName",
                                         typeof(string), typeof(LabeledDeviceParameterControl));

        /// <summary>
        /// Gets or sets the name of the device parameter.
        /// </summary>
        public string InternalName
        {
            // These wrappers only forward to GetValue and SetValue. XAML and bindings set the
            // dependency property directly, so logic placed here would be skipped. No default is
            // registered, so this returns null until set.
            get { return (string)GetValue(InternalNameProperty); }
            set { SetValue(InternalNameProperty, value); }
        }

        /// <summary>
        /// Label for the device parameter
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label",
                                         typeof(string), typeof(LabeledDeviceParameterControl));  

        /// <summary>
        /// Gets or sets the label for the device parameter.
        /// </summary>
        public string Label
        {
            // No default is registered, so this is null until set.
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

		#region DeviceParameterControlWidth

		/// <summary>
		/// Control width is bound to the width of the Device Parameter Control Width in the Device Setup Control.
		/// </summary>
		public static readonly DependencyProperty DeviceParameterControlWidthProperty =
			DependencyProperty.Register("DeviceParameterControlWidth",
										 typeof(double), typeof(LabeledDeviceParameterControl),
										 new PropertyMetadata(110.0));

		/// <summary>
		/// Gets or sets the min width of the device parameter control.
		/// </summary>
		/// <value>
		/// The width of the device parameter control.
		/// </value>
		public double DeviceParameterControlWidth
		{
			// The default is 110.0. The literal must be a double, because a default whose type
			// differs from the registered property type makes registration throw.
			get { return (double)GetValue(DeviceParameterControlWidthProperty); }
			set { SetValue(DeviceParameterControlWidthProperty, value); }
		}

		#endregion DeviceParameterControlWidth

		#region Orientation

		/// <summary>
		/// Orientation, which can be Horizontal or Vertical
		/// </summary>
		public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation",
                                         typeof(Orientation), typeof(LabeledDeviceParameterControl),
                                         new PropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// Gets or sets the Orientation
        /// </summary>
        /// <value>
        /// The Orientation: Horizontal or Vertical.
        /// </value>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        #endregion Orientation

        #region DeviceParameter

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty DeviceParameterProperty =
            DependencyProperty.Register("DeviceParameter",
                                         typeof(DeviceParameter), typeof(LabeledDeviceParameterControl));

        /// <summary>
        /// Gets or sets the device parameter.
        /// </summary>
        /// <value>
        /// The device parameter.
        /// </value>
        public DeviceParameter DeviceParameter
        {
            // No default is registered, so this is null until a parameter is assigned or bound.
            get { return (DeviceParameter)GetValue(DeviceParameterProperty); }
            set { SetValue(DeviceParameterProperty, value); }
        }

        #endregion DeviceParameter

        #region VisibilityControls

        /// <summary>
        /// The default is Collapsed, unlike VisibilityOfLabel, which defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty InvisibilityProperty =
            DependencyProperty.Register("Invisibility",
                                         typeof(Visibility), typeof(LabeledDeviceParameterControl),
                                         new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Gets or sets the Visibility Modus
        /// </summary>
        /// <value>
        /// The Visibility Modus: Collapsed or Visible.
        /// </value>
        public Visibility Invisibility
        {
            get { return (Visibility)GetValue(InvisibilityProperty); }
            set { SetValue(InvisibilityProperty, value); }
        }

        public static readonly DependencyProperty VisibilityOfLabelProperty =
            DependencyProperty.Register("VisibilityOfLabel",
                                         typeof(Visibility), typeof(LabeledDeviceParameterControl),
                                         new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets the Visibility of Name Label
        /// </summary>
        /// <value>
        /// The Visibility of Name Label: Collapsed or Visible.
        /// </value>
        public Visibility VisibilityOfLabel
        {
            get { return (Visibility)GetValue(VisibilityOfLabelProperty); }
            set { SetValue(VisibilityOfLabelProperty, value); }
        }

        #endregion VisibilityControls

        #region UseInternalNameAsLabel

        /// <summary>
        /// Dependency Property, which switches between label or internal name.
        /// </summary>
        /// <value>
        /// true: InternalName is used as label
        /// false: Label with localized text is used as label
        /// </value>
        public static readonly DependencyProperty UseInternalNameAsLabelProperty =
            DependencyProperty.Register("UseInternalNameAsLabel",
                                         typeof(bool), typeof(LabeledDeviceParameterControl),
                                         new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether [use internal name as label].
        /// </summary>
        /// <value>
        /// true: InternalName is used as label
        /// false: Label with localized text is used as label
        /// </value>
        public bool UseInternalNameAsLabel
        {
            get { return (bool)GetValue(UseInternalNameAsLabelProperty); }
            set { SetValue(UseInternalNameAsLabelProperty, value); }
        }
        #endregion UseInternalNameAsLabel

        #region ShowUnit

        /// <summary>
        /// Dependency Property, which switches between hide or show the unit.
        /// </summary>
        /// <value>
        /// true: Unit will be shown
        /// false: Unit will be hidden
        /// </value>
        public static readonly DependencyProperty ShowUnitProperty =
            DependencyProperty.Register("ShowUnit",
                                         typeof(bool), typeof(LabeledDeviceParameterControl),
                                         new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether [show unit].
        /// </summary>
        /// <value>
        /// true: hidden unit will be displayed
        /// false: unit will be hidden
        /// </value>
        public bool ShowUnit
        {
            // The default is false, so the unit stays hidden unless this is set.
            get { return (bool)GetValue(ShowUnitProperty); }
            set { SetValue(ShowUnitProperty, value); }
        }
        #endregion ShowUnit        

        #region CounterOffset

        
        /// <summary>
        /// Dependency Property for the CounterOffset
        /// </summary>
        public static readonly DependencyProperty CounterOffsetProperty =
            DependencyProperty.Register("CounterOffset",
                                         typeof(int), typeof(LabeledDeviceParameterControl),
                                         new PropertyMetadata((o, args) =>
                                         {
                                             // Runs on every change of CounterOffset. The whole
                                             // new value is added to the panel's
                                             // VisibleChildCounter, not the difference from the
                                             // old value, so changing 0 to 2 and then to 3 adds 5
                                             // in total. Setting an equal value raises no change,
                                             // so nothing is added. The sender is always this
                                             // control type, because the property is registered on
                                             // it.
                                             LabeledDeviceParameterPanel panel = ViewModelBase.FindParent<LabeledDeviceParameterPanel>(o);
                                             // Without a LabeledDeviceParameterPanel ancestor at
                                             // the moment of the change, this callback adds
                                             // nothing to any counter.
                                             if (panel != null)
                                                 panel.VisibleChildCounter += ((LabeledDeviceParameterControl)o).CounterOffset;
                                         }));
        /// <summary>
        /// Gets or sets the counter offset.
        /// </summary>
        /// <value>
        /// The counter offset.
        /// </value>
        public int CounterOffset
        {
            // Assigning through this setter raises the change callback above and so also changes
            // the panel counter.
            get { return (int)GetValue(CounterOffsetProperty); }
            set { SetValue(CounterOffsetProperty, value); }
        }

        #endregion CounterOffset

        #region ForceValueNotationType

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ForceValueNotationTypeProperty =
            DependencyProperty.Register("ForceValueNotationType",
                                         typeof(string), typeof(LabeledDeviceParameterControl));

        /// <summary>
        /// Gets or sets the value notation type.
        /// </summary>
        /// <value>
        /// The value notation type.
        /// </value>
        public string ForceValueNotationType
        {
            // No default is registered, so this is null until set.
            get { return (string)GetValue(ForceValueNotationTypeProperty); }
            set { SetValue(ForceValueNotationTypeProperty, value); }
        }

        #endregion ForceValueNotationType  

        #region ShowPlaceholder

        /// <summary>
        /// Dependency Property. Controls whether a placeholder text should be displayed 
        /// when there's no data in the TextBox.
        /// Default is false
        /// </summary>
        public static readonly DependencyProperty ShowPlaceholderProperty =
            DependencyProperty.Register("ShowPlaceholder",
                                         typeof(bool), typeof(LabeledDeviceParameterControl),
                                         new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets if a placeholder is displayed in empty TextBoxes.
        /// </summary>
        /// <value>
        /// true if the placeholder is visible, otherwise false.
        /// </value>
        public bool ShowPlaceholder
        {
            get { return (bool)GetValue(ShowPlaceholderProperty); }
            set { SetValue(ShowPlaceholderProperty, value); }
        }

        #endregion ShowPlaceholder

        #endregion Dependency Properties

        static LabeledDeviceParameterControl()
        {
            // Runs once before the type is first used. Without the override the control looks up
            // the Control base style, which has no template, so nothing from this control's
            // template would be shown.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledDeviceParameterControl), new FrameworkPropertyMetadata(typeof(LabeledDeviceParameterControl)));
        }
    }
}
