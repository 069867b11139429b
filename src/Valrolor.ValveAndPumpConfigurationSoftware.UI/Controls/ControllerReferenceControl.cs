/*
 * Declares a WPF Control with two dependency properties: Text, which starts empty, and Direction,
 * which starts as LeftToRight. It also tells WPF to take the control's look from the default style
 * keyed to this type. The class has no logic, so any visible difference between directions comes
 * only from that style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class ControllerReferenceControl : Control
    {
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty DirectionProperty;

        static ControllerReferenceControl()
        {
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ControllerReferenceControl), new UIPropertyMetadata(string.Empty));
            DirectionProperty = DependencyProperty.Register("Direction", typeof(ControllerReferenceDirection), typeof(ControllerReferenceControl), new UIPropertyMetadata(ControllerReferenceDirection.LeftToRight));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControllerReferenceControl), new FrameworkPropertyMetadata(typeof(ControllerReferenceControl)));
        }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public ControllerReferenceDirection Direction { get { return (ControllerReferenceDirection)GetValue(DirectionProperty); } set { SetValue(DirectionProperty, value); } }
    }
}
