/*
 * Templated up/down control whose increase and decrease commands are supplied from outside and are
 * typed for an UpDownButtonControl parameter. It tracks a nullable Increment that falls back to
 * DefaultIncrement (I1) while unset. ChangeIncrementCommand lets a context menu pick a step, and
 * ChangeIncrement lets callers step the choice within limits that depend on ValueType. While a
 * context menu from its template is open, NumberOfOpenChildContextMenus on an enclosing
 * PopupWindow is raised by one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class UpDownButtonControl : Control
    {

        public static readonly DependencyProperty IncreaseCommandProperty = DependencyProperty.Register("IncreaseCommand", typeof(DelegateCommand<UpDownButtonControl>), typeof(UpDownButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty DecreaseCommandProperty = DependencyProperty.Register("DecreaseCommand", typeof(DelegateCommand<UpDownButtonControl>), typeof(UpDownButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(ExtendedTextBoxValueType), typeof(UpDownButtonControl), new PropertyMetadata(ExtendedTextBoxValueType.None));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(ExtendedTextBoxIncrement?), typeof(UpDownButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty DefaultIncrementProperty = DependencyProperty.Register("DefaultIncrement", typeof(ExtendedTextBoxIncrement), typeof(UpDownButtonControl), new PropertyMetadata(ExtendedTextBoxIncrement.I1));
        public static readonly DependencyProperty StorePermanentProperty = DependencyProperty.Register("StorePermanent", typeof(bool), typeof(UpDownButtonControl), new PropertyMetadata(true));
        public DelegateCommand<UpDownButtonControl> IncreaseCommand { get { return (DelegateCommand<UpDownButtonControl>)GetValue(IncreaseCommandProperty); } set { SetValue(IncreaseCommandProperty, value); } }
        public DelegateCommand<UpDownButtonControl> DecreaseCommand { get { return (DelegateCommand<UpDownButtonControl>)GetValue(DecreaseCommandProperty); } set { SetValue(DecreaseCommandProperty, value); } }
        public ExtendedTextBoxValueType ValueType { get { return (ExtendedTextBoxValueType)GetValue(ValueTypeProperty); } set { SetValue(ValueTypeProperty, value); } }
        public ExtendedTextBoxIncrement? Increment { get { return (ExtendedTextBoxIncrement?)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }
        public ExtendedTextBoxIncrement DefaultIncrement { get { return (ExtendedTextBoxIncrement)GetValue(DefaultIncrementProperty); } set { SetValue(DefaultIncrementProperty, value); } }
        public bool StorePermanent { get { return (bool)GetValue(StorePermanentProperty); } set { SetValue(StorePermanentProperty, value); } }

        /// <summary>
        /// Set once in the constructor, so each instance has its own command.
        /// </summary>
        public DelegateCommand<ExtendedTextBoxIncrement?> ChangeIncrementCommand { get; private set; }

        static UpDownButtonControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownButtonControl), new FrameworkPropertyMetadata(typeof(UpDownButtonControl)));
        }

        public UpDownButtonControl()
        {
            // The command is disabled for the step already in use. A null parameter is enabled
            // only while a step is set, and choosing it clears Increment so that DefaultIncrement
            // applies again.
            ChangeIncrementCommand = new DelegateCommand<ExtendedTextBoxIncrement?>(x => x != Increment, x => { Increment = x; });
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Without a Grid named contextMenuContainingMainGrid in the template, no handlers are
            // attached; each applied template hooks its own grid.
            if (Template.FindName("contextMenuContainingMainGrid", this) is Grid grid)
            {
                grid.ContextMenuOpening += (s, a) =>
                {
                    // The parent PopupWindow is looked up when the event fires, not cached.
                    // Outside a PopupWindow nothing is counted.
                    var popupWindow = ViewModelBase.FindParent<PopupWindow>(this);
                    if (popupWindow != null)
                    {
                        popupWindow.NumberOfOpenChildContextMenus++;
                    }
                };
                // Closing must pair with opening, or the counter on the popup drifts.
                grid.ContextMenuClosing += (s, a) =>
                {
                    var popupWindow = ViewModelBase.FindParent<PopupWindow>(this);
                    if (popupWindow != null)
                    {
                        popupWindow.NumberOfOpenChildContextMenus--;
                    }
                };
            }
        }
        /// <summary>
        /// Moves the step by offset positions in the enum's integer order and clamps it. Hex and
        /// Integer allow 0..3, Percentage allows 1..5, and Double and every other type allow 0..6.
        /// </summary>
        internal void ChangeIncrement(int offset)
        {
            int min = 0;
            int max = 6;
            switch (ValueType)
            {
                case ExtendedTextBoxValueType.Hex:
                    max = 3;
                    break;
                case ExtendedTextBoxValueType.Integer:
                    max = 3;
                    break;
                case ExtendedTextBoxValueType.Double:
                    break;
                case ExtendedTextBoxValueType.Percentage:
                    min = 1;
                    max = 5;
                    break;
            }
            // With Integer and a current value of 3, offset +1 gives min(3, 4) = 3, so stepping
            // past the end keeps the last step. An unset Increment starts from DefaultIncrement.
            Increment = (ExtendedTextBoxIncrement)Math.Max(min, Math.Min(max, (int)(Increment ?? DefaultIncrement) + offset));
        }
    }
}
