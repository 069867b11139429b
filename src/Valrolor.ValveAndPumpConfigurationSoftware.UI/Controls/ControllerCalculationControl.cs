/*
 * Declares a WPF ItemsControl that only exposes dependency properties. There is one calculation
 * Type, and each of four sides (left, top, right, bottom) has a summation type and a signal name.
 * The static constructor points the control at the default style keyed to this type, so that style
 * decides how the items and these properties are drawn. The properties share no state and run no
 * change callbacks, so the four sides never affect one another.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class ControllerCalculationControl : ItemsControl
    {
        /// <summary>
        /// Each registered field is assigned once in the static constructor, which runs before any
        /// instance exists, so the wrappers below can rely on it being set.
        /// </summary>
        public static readonly DependencyProperty TypeProperty;
        public static readonly DependencyProperty LeftSummationTypeProperty;
        public static readonly DependencyProperty TopSummationTypeProperty;
        public static readonly DependencyProperty RightSummationTypeProperty;
        public static readonly DependencyProperty BottomSummationTypeProperty;
        public static readonly DependencyProperty LeftSignalNameProperty;
        public static readonly DependencyProperty TopSignalNameProperty;
        public static readonly DependencyProperty RightSignalNameProperty;
        public static readonly DependencyProperty BottomSignalNameProperty;

        static ControllerCalculationControl()
        {
            // Type starts as Summation on every new instance until something sets it.
            TypeProperty = DependencyProperty.Register("Type", typeof(ControllerCalculationType), typeof(ControllerCalculationControl), new UIPropertyMetadata(ControllerCalculationType.Summation));
            // Each side's summation type defaults to None and stays there unless it is set for
            // that side.
            LeftSummationTypeProperty = DependencyProperty.Register("LeftSummationType", typeof(ControllerCalculationSummationType), typeof(ControllerCalculationControl), new UIPropertyMetadata(ControllerCalculationSummationType.None));
            TopSummationTypeProperty = DependencyProperty.Register("TopSummationType", typeof(ControllerCalculationSummationType), typeof(ControllerCalculationControl), new UIPropertyMetadata(ControllerCalculationSummationType.None));
            RightSummationTypeProperty = DependencyProperty.Register("RightSummationType", typeof(ControllerCalculationSummationType), typeof(ControllerCalculationControl), new UIPropertyMetadata(ControllerCalculationSummationType.None));
            BottomSummationTypeProperty = DependencyProperty.Register("BottomSummationType", typeof(ControllerCalculationSummationType), typeof(ControllerCalculationControl), new UIPropertyMetadata(ControllerCalculationSummationType.None));
            // Signal names default to an empty string rather than null, so a template reading them
            // gets a string when nothing was set. An explicit null is still accepted because the
            // registered type is string.
            LeftSignalNameProperty = DependencyProperty.Register("LeftSignalName", typeof(string), typeof(ControllerCalculationControl), new UIPropertyMetadata(string.Empty));
            TopSignalNameProperty = DependencyProperty.Register("TopSignalName", typeof(string), typeof(ControllerCalculationControl), new UIPropertyMetadata(string.Empty));
            RightSignalNameProperty = DependencyProperty.Register("RightSignalName", typeof(string), typeof(ControllerCalculationControl), new UIPropertyMetadata(string.Empty));
            BottomSignalNameProperty = DependencyProperty.Register("BottomSignalName", typeof(string), typeof(ControllerCalculationControl), new UIPropertyMetadata(string.Empty));
            // Points the default style key at this exact type so WPF looks up the style keyed by
            // ControllerCalculationControl instead of the plain ItemsControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControllerCalculationControl), new FrameworkPropertyMetadata(typeof(ControllerCalculationControl)));
        }

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue. XAML bindings and styles use the
        /// registered properties directly, so logic added inside a wrapper would be bypassed by
        /// them.
        /// </summary>
        public ControllerCalculationType Type { get { return (ControllerCalculationType)GetValue(TypeProperty); } set { SetValue(TypeProperty, value); } }
        public ControllerCalculationSummationType LeftSummationType { get { return (ControllerCalculationSummationType)GetValue(LeftSummationTypeProperty); } set { SetValue(LeftSummationTypeProperty, value); } }
        public ControllerCalculationSummationType TopSummationType { get { return (ControllerCalculationSummationType)GetValue(TopSummationTypeProperty); } set { SetValue(TopSummationTypeProperty, value); } }
        public ControllerCalculationSummationType RightSummationType { get { return (ControllerCalculationSummationType)GetValue(RightSummationTypeProperty); } set { SetValue(RightSummationTypeProperty, value); } }
        public ControllerCalculationSummationType BottomSummationType { get { return (ControllerCalculationSummationType)GetValue(BottomSummationTypeProperty); } set { SetValue(BottomSummationTypeProperty, value); } }
        public string LeftSignalName { get { return (string)GetValue(LeftSignalNameProperty); } set { SetValue(LeftSignalNameProperty, value); } }
        public string TopSignalName { get { return (string)GetValue(TopSignalNameProperty); } set { SetValue(TopSignalNameProperty, value); } }
        public string RightSignalName { get { return (string)GetValue(RightSignalNameProperty); } set { SetValue(RightSignalNameProperty, value); } }
        public string BottomSignalName { get { return (string)GetValue(BottomSignalNameProperty); } set { SetValue(BottomSignalNameProperty, value); } }
    }
}
