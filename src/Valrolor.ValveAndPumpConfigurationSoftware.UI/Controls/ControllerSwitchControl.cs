/*
 * Declares a WPF ItemsControl for a switch between two inputs, A and B. It has names for the
 * inputs, their signals, the switch signal and the output, plus a three-state active flag and a
 * Visibility for each input. The change callbacks keep the two flags in step: making one side true
 * forces the other false, making it false forces the other true, and null on either side makes
 * both null. Each callback also sets its own side's Visibility, which a style can bind directly.
 * The default style keyed to this type supplies the visuals.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class ControllerSwitchControl : ItemsControl
    {
        public static readonly DependencyProperty AInputNameProperty;
        public static readonly DependencyProperty BInputNameProperty;
        public static readonly DependencyProperty ASignalNameProperty;
        public static readonly DependencyProperty BSignalNameProperty;
        public static readonly DependencyProperty SwitchSignalNameProperty;
        public static readonly DependencyProperty OutSignalNameProperty;
        public static readonly DependencyProperty IsAActiveProperty;
        public static readonly DependencyProperty IsBActiveProperty;
        public static readonly DependencyProperty AVisibilityProperty;
        public static readonly DependencyProperty BVisibilityProperty;

        static ControllerSwitchControl()
        {
            // The input names default to the literal labels A and B, while every signal name
            // starts as an empty string.
            AInputNameProperty = DependencyProperty.Register("AInputName", typeof(string), typeof(ControllerSwitchControl), new UIPropertyMetadata("A"));
            BInputNameProperty = DependencyProperty.Register("BInputName", typeof(string), typeof(ControllerSwitchControl), new UIPropertyMetadata("B"));
            ASignalNameProperty = DependencyProperty.Register("ASignalName", typeof(string), typeof(ControllerSwitchControl), new UIPropertyMetadata(string.Empty));
            BSignalNameProperty = DependencyProperty.Register("BSignalName", typeof(string), typeof(ControllerSwitchControl), new UIPropertyMetadata(string.Empty));
            SwitchSignalNameProperty = DependencyProperty.Register("SwitchSignalName", typeof(string), typeof(ControllerSwitchControl), new UIPropertyMetadata(string.Empty));
            OutSignalNameProperty = DependencyProperty.Register("OutSignalName", typeof(string), typeof(ControllerSwitchControl), new UIPropertyMetadata(string.Empty));
            // Both flags start as null and both visibilities as Visible, which is the state the
            // callbacks would produce themselves. Callbacks do not run for defaults, so a new
            // control is already consistent without any write.
            IsAActiveProperty = DependencyProperty.Register("IsAActive", typeof(bool?), typeof(ControllerSwitchControl), new PropertyMetadata(null, (s, a) =>
            {
                // Trace for IsAActive = true: AVisibility becomes Visible and IsBActive is set to
                // false. B's callback then collapses BVisibility and finds IsAActive already true,
                // so it writes nothing and the exchange ends after one round.
                if ((s as ControllerSwitchControl).IsAActive == true)
                {
                    if ((s as ControllerSwitchControl).AVisibility != Visibility.Visible)
                    {
                        (s as ControllerSwitchControl).AVisibility = Visibility.Visible;
                    }

                    // Each cross-write is guarded by a comparison, so a side writes the other flag
                    // only when it differs. Together with WPF skipping the callback when a value
                    // is unchanged, this stops the two callbacks from calling each other
                    // endlessly.
                    if ((s as ControllerSwitchControl).IsBActive != false)
                    {
                        (s as ControllerSwitchControl).IsBActive = false;
                    }
                }
                else if ((s as ControllerSwitchControl).IsAActive == false)
                {
                    // False on A collapses A and turns B on, so only B is shown.
                    if ((s as ControllerSwitchControl).AVisibility != Visibility.Collapsed)
                    {
                        (s as ControllerSwitchControl).AVisibility = Visibility.Collapsed;
                    }

                    if ((s as ControllerSwitchControl).IsBActive != true)
                    {
                        (s as ControllerSwitchControl).IsBActive = true;
                    }
                }
                else if ((s as ControllerSwitchControl).IsAActive == null)
                {
                    // Null means neither side is chosen: A is shown again and B is set to null.
                    // B's callback then shows B too, so both inputs are visible.
                    if ((s as ControllerSwitchControl).AVisibility != Visibility.Visible)
                    {
                        (s as ControllerSwitchControl).AVisibility = Visibility.Visible;
                    }

                    if ((s as ControllerSwitchControl).IsBActive != null)
                    {
                        (s as ControllerSwitchControl).IsBActive = null;
                    }
                }
            }));
            // Mirrors the IsAActive callback with A and B swapped, so setting either flag to the
            // same state yields the same final pair of values.
            IsBActiveProperty = DependencyProperty.Register("IsBActive", typeof(bool?), typeof(ControllerSwitchControl), new PropertyMetadata(null, (s, a) =>
            {
                if ((s as ControllerSwitchControl).IsBActive == true)
                {
                    if ((s as ControllerSwitchControl).BVisibility != Visibility.Visible)
                    {
                        (s as ControllerSwitchControl).BVisibility = Visibility.Visible;
                    }

                    if ((s as ControllerSwitchControl).IsAActive != false)
                    {
                        (s as ControllerSwitchControl).IsAActive = false;
                    }
                }
                else if ((s as ControllerSwitchControl).IsBActive == false)
                {
                    if ((s as ControllerSwitchControl).BVisibility != Visibility.Collapsed)
                    {
                        (s as ControllerSwitchControl).BVisibility = Visibility.Collapsed;
                    }
                    if ((s as ControllerSwitchControl).IsAActive != true)
                    {
                        (s as ControllerSwitchControl).IsAActive = true;
                    }
                }
                else if ((s as ControllerSwitchControl).IsBActive == null)
                {
                    if ((s as ControllerSwitchControl).BVisibility != Visibility.Visible)
                    {
                        (s as ControllerSwitchControl).BVisibility = Visibility.Visible;
                    }
                    if ((s as ControllerSwitchControl).IsAActive != null)
                    {
                        (s as ControllerSwitchControl).IsAActive = null;
                    }
                }
            }));
            // The visibilities are plain settable properties. Writing them directly does not
            // change either active flag, and the next change of a flag overwrites them.
            AVisibilityProperty = DependencyProperty.Register("AVisibility", typeof(Visibility), typeof(ControllerSwitchControl), new PropertyMetadata(Visibility.Visible));
            BVisibilityProperty = DependencyProperty.Register("BVisibility", typeof(Visibility), typeof(ControllerSwitchControl), new PropertyMetadata(Visibility.Visible));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControllerSwitchControl), new FrameworkPropertyMetadata(typeof(ControllerSwitchControl)));
        }

        public string AInputName { get { return (string)GetValue(AInputNameProperty); } set { SetValue(AInputNameProperty, value); } }
        public string BInputName { get { return (string)GetValue(BInputNameProperty); } set { SetValue(BInputNameProperty, value); } }
        public string ASignalName { get { return (string)GetValue(ASignalNameProperty); } set { SetValue(ASignalNameProperty, value); } }
        public string BSignalName { get { return (string)GetValue(BSignalNameProperty); } set { SetValue(BSignalNameProperty, value); } }
        public string SwitchSignalName { get { return (string)GetValue(SwitchSignalNameProperty); } set { SetValue(SwitchSignalNameProperty, value); } }
        public string OutSignalName { get { return (string)GetValue(OutSignalNameProperty); } set { SetValue(OutSignalNameProperty, value); } }
        /// <summary>
        /// The callbacks write the opposite flag with SetValue. If that flag has a one-way binding,
        /// the local value written by a callback replaces the binding the first time the flags
        /// change.
        /// </summary>
        public bool? IsAActive { get { return (bool?)GetValue(IsAActiveProperty); } set { SetValue(IsAActiveProperty, value); } }
        public bool? IsBActive { get { return (bool?)GetValue(IsBActiveProperty); } set { SetValue(IsBActiveProperty, value); } }
        public Visibility AVisibility { get { return (Visibility)GetValue(AVisibilityProperty); } set { SetValue(AVisibilityProperty, value); } }
        public Visibility BVisibility { get { return (Visibility)GetValue(BVisibilityProperty); } set { SetValue(BVisibilityProperty, value); } }
    }
}
