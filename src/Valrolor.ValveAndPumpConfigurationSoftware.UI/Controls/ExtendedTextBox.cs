/*
 * A TextBox that steps its numeric text up or down and pushes the result to the bound source.
 * Stepping can come from the two commands, from Ctrl+Up/Down, or from Ctrl+mouse wheel. Each path
 * takes an ExtendedTextBoxIncrement from an UpDownButtonControl (its Increment, or its
 * DefaultIncrement when Increment is null) and turns it into text with Convert. increaseDecrease
 * then parses Text according to ValueType, adds the signed step and writes Text back. Separately,
 * Enter commits the typed text to the source, and Escape reloads it from the source.
 */
using Valrolor.Windows;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>Extended textbox with some additional value manipulations like increase/decrease by up/down keys or mouse wheel.</summary>
    public class ExtendedTextBox : TextBox
    {
        #region Public Fields

        /// <summary>Identifies the DefaultIncrement dependency property.</summary>
        public static readonly DependencyProperty DefaultIncrementProperty;

        /// <summary>Identifies the Increment dependency property.</summary>
        public static readonly DependencyProperty IncrementProperty;

        /// <summary>Identifies the PrefixText dependency property.</summary>
        public static readonly DependencyProperty PrefixTextProperty;

        /// <summary>Identifies the SelectFocusOnGotVisible dependency property.</summary>
        public static readonly DependencyProperty SelectFocusOnGotVisibleProperty;

        /// <summary>Identifies the ShowInEditMode dependency property.</summary>
        public static readonly DependencyProperty ShowInEditModeProperty;

        /// <summary>Identifies the StorePermanent dependency property.</summary>
        public static readonly DependencyProperty StorePermanentProperty;

        /// <summary>Identifies the SuffixText dependency property.</summary>
        public static readonly DependencyProperty SuffixTextProperty;

        /// <summary>Identifies the ValueType dependency property.</summary>
        public static readonly DependencyProperty ValueTypeProperty;

        #endregion Public Fields

        #region Constructors

        /// <summary>Initializes static members of the <see cref="ExtendedTextBox"/> class.</summary>
        static ExtendedTextBox()
        {
            ShowInEditModeProperty = DependencyProperty.Register("ShowInEditMode", typeof(bool), typeof(ExtendedTextBox), new PropertyMetadata(true));
            PrefixTextProperty = DependencyProperty.Register("PrefixText", typeof(string), typeof(ExtendedTextBox), new PropertyMetadata(null));
            SuffixTextProperty = DependencyProperty.Register("SuffixText", typeof(string), typeof(ExtendedTextBox), new PropertyMetadata(null));
            // The default None reaches the default branch in increaseDecrease, which returns
            // without touching Text, so no stepping happens until ValueType is set to Integer,
            // Hex, Percentage or Double.
            ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(ExtendedTextBoxValueType), typeof(ExtendedTextBox), new PropertyMetadata(ExtendedTextBoxValueType.None));
            // Nullable with a null default, so "no explicit increment" can be told apart from a
            // chosen one; the stepping code falls back to DefaultIncrement (I1 unless set) when
            // the UpDownButtonControl's Increment is null.
            IncrementProperty = DependencyProperty.Register("Increment", typeof(ExtendedTextBoxIncrement?), typeof(ExtendedTextBox), new PropertyMetadata(null));
            DefaultIncrementProperty = DependencyProperty.Register("DefaultIncrement", typeof(ExtendedTextBoxIncrement), typeof(ExtendedTextBox), new PropertyMetadata(ExtendedTextBoxIncrement.I1));
            StorePermanentProperty = DependencyProperty.Register("StorePermanent", typeof(bool), typeof(ExtendedTextBox), new PropertyMetadata(true));
            SelectFocusOnGotVisibleProperty = DependencyProperty.Register("SelectFocusOnGotVisible", typeof(bool), typeof(ExtendedTextBox), new PropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedTextBox), new FrameworkPropertyMetadata(typeof(ExtendedTextBox)));
        }

        /// <summary>Initializes a new instance of the <see cref="ExtendedTextBox"/> class.</summary>
        public ExtendedTextBox()
        {
            // The command parameter supplies the step size. With Increment null and
            // DefaultIncrement I10, the string "10" is passed with factor 1, so an Integer value
            // of 5 becomes 15. A null parameter throws on x.Increment.
            IncreaseCommand = new DelegateCommand<UpDownButtonControl>(x =>
            {
                ExtendedTextBoxIncrement increment = x.Increment ?? x.DefaultIncrement;
                increaseDecrease(Convert(increment), 1);
            });

            // Same increment resolution as IncreaseCommand, but with factor -1, so the step is
            // subtracted: an Integer value of 5 with increment I10 becomes -5.
            DecreaseCommand = new DelegateCommand<UpDownButtonControl>(x =>
            {
                ExtendedTextBoxIncrement increment = x.Increment ?? x.DefaultIncrement;
                increaseDecrease(Convert(increment), -1);
            });

            // When the box does not have focus yet, the first click only focuses it. Marking the
            // event handled stops the TextBox's own mouse-down handling, so that click does not
            // place the caret and undo the SelectAll run by the focus handlers.
            PreviewMouseLeftButtonDown += (s, a) =>
            {
                if (!IsKeyboardFocusWithin)
                {
                    Focus();
                    a.Handled = true;
                }
            };

            // Focusing selects everything, so a double click would otherwise leave all text
            // selected. When the selection covers the whole text, it is cleared and the caret
            // moves to the character nearest the mouse; passing true snaps to the closest
            // character even off the text.
            MouseDoubleClick += (s, a) =>
            {
                if (SelectedText == Text)
                {
                    Select(0, 0);
                    CaretIndex = this.GetCharacterIndexFromPoint(Mouse.GetPosition(this), true);
                }
            };

            // Both events select all, so the text is fully selected whether focus arrives through
            // the keyboard or only logically.
            GotKeyboardFocus += (s, a) => { SelectAll(); };
            GotFocus += (s, a) => { SelectAll(); };
            Loaded += (s, a) => { if (SelectFocusOnGotVisible) { Focus(); } };
            // Runs only on the change to visible. Unlike the Loaded handler above, which only
            // focuses, this one also selects all.
            IsVisibleChanged += (s, a) => { if (IsVisible && SelectFocusOnGotVisible) { Focus(); SelectAll(); } };

            // Enter and Tab push the current text to the bound source right away instead of
            // waiting for the binding's own trigger. This happens only while the box itself holds
            // keyboard focus.
            KeyDown += (s, a) =>
            {
                if (a.Key == Key.Enter || a.Key == Key.Tab)
                {
                    if (IsKeyboardFocused)
                    {
                        BindingExpression bindingExpression = GetBindingExpression(TextProperty);
                        if (bindingExpression != null)
                        {
                            bindingExpression.UpdateSource();
                        }

                        // Tab is left unhandled so keyboard navigation still moves focus on; only
                        // Enter is consumed.
                        if (a.Key != Key.Tab)
                        {
                            a.Handled = true;
                        }
                    }
                }
                else
                {
                    // Escape discards the edit by reloading Text from the source. Focus then moves
                    // to the templated parent when it is a UIElement, and the key is consumed.
                    if (a.Key == Key.Escape && IsKeyboardFocused)
                    {
                        BindingExpression bindingExpression = GetBindingExpression(TextProperty);
                        if (bindingExpression != null)
                        {
                            bindingExpression.UpdateTarget();
                        }

                        if (TemplatedParent is UIElement)
                        {
                            ((UIElement)TemplatedParent).Focus();
                        }

                        a.Handled = true;
                    }
                }
            };

            // Handled in the preview phase, before the TextBox's own Up/Down caret handling. Plain
            // Up/Down are not intercepted. Ctrl changes the value, and Ctrl+Shift changes the
            // increment. Both need the template part named UpDownButtonControl and keyboard focus
            // on the box; otherwise the key passes through.
            PreviewKeyDown += (s, a) =>
            {
                if (a.Key == Key.Up || a.Key == Key.Down)
                {
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        if (Template.FindName("UpDownButtonControl", this) is UpDownButtonControl upDownButtonControl
                            && IsKeyboardFocused)
                        {
                            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                            {
                                // Down passes 1 and Up passes -1 to ChangeIncrement, the opposite
                                // sign from the value step below; what the sign selects is decided
                                // by ChangeIncrement.
                                upDownButtonControl.ChangeIncrement(a.Key == Key.Down ? 1 : -1);
                            }
                            else
                            {
                                ExtendedTextBoxIncrement increment = upDownButtonControl.Increment ?? upDownButtonControl.DefaultIncrement;
                                // Up adds and Down subtracts. For example, Ctrl+Up with increment
                                // I100 on Integer text "250" gives "350".
                                increaseDecrease(Convert(increment), a.Key == Key.Down ? -1 : 1);
                            }

                            a.Handled = true;
                        }
                    }
                }
            };

            // A zero delta is ignored. A negative delta (wheel turned toward the user) steps down,
            // and a positive one steps up. Shift again changes the increment instead of the value.
            PreviewMouseWheel += (s, a) =>
            {
                if (a.Delta != 0)
                {
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        if (Template.FindName("UpDownButtonControl", this) is UpDownButtonControl upDownButtonControl)
                        {
                            if (IsKeyboardFocused)
                            {
                                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                                {
                                    upDownButtonControl.ChangeIncrement(a.Delta < 0 ? 1 : -1);
                                }
                                else
                                {
                                    ExtendedTextBoxIncrement increment = upDownButtonControl.Increment ?? upDownButtonControl.DefaultIncrement;
                                    // For example, one wheel notch toward the user with increment
                                    // D1 on Double text "2.00" gives "1.90".
                                    increaseDecrease(Convert(increment), a.Delta < 0 ? -1 : 1);
                                }

                                // Only consumed when a step or increment change happened, so an
                                // unfocused box lets the wheel event continue routing.
                                a.Handled = true;
                            }
                            else
                            {
                                // The first Ctrl+wheel on an unfocused box only focuses it without
                                // stepping. Focus is not taken while the up/down part itself is
                                // focused.
                                if (!upDownButtonControl.IsFocused)
                                {
                                    Focus();
                                }
                            }
                        }
                    }
                }
            };
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>Gets or set the DefaultIncrement.</summary>
        /// <value>The DefaultIncrement value.</value>
        public ExtendedTextBoxIncrement DefaultIncrement
        {
            get { return (ExtendedTextBoxIncrement)GetValue(DefaultIncrementProperty); }
            set { SetValue(DefaultIncrementProperty, value); }
        }

        /// <summary>Gets the DelegateCommand for decrementing the value.</summary>
        public DelegateCommand<UpDownButtonControl> DecreaseCommand { get; private set; }

        /// <summary>Gets or sets the Increment.</summary>
        /// <value>The Increment value.</value>
        public ExtendedTextBoxIncrement? Increment
        {
            get { return (ExtendedTextBoxIncrement?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        /// <summary>Gets the DelegateCommand for incrementing the value.</summary>
        public DelegateCommand<UpDownButtonControl> IncreaseCommand { get; private set; }

        /// <summary>Gets or sets the PrefixText.</summary>
        /// <value>The PrefixText value.</value>
        public string PrefixText
        {
            get { return (string)GetValue(PrefixTextProperty); }
            set { SetValue(PrefixTextProperty, value); }
        }

        /// <summary>Gets or sets a value indicating whether the textbox takes the focus when it gets visible.</summary>
        /// <value>The SelectFocusOnGotVisible value.</value>
        public bool SelectFocusOnGotVisible
        {
            get { return (bool)GetValue(SelectFocusOnGotVisibleProperty); }
            set { SetValue(SelectFocusOnGotVisibleProperty, value); }
        }

        /// <summary>Gets or sets the current edit mode.</summary>
        /// <value>
        /// <c>true</c> if the TextBox is shown in edit mode, <c>false</c> otherwise.
        /// </value>
        public bool ShowInEditMode
        {
            get { return (bool)GetValue(ShowInEditModeProperty); }
            set { SetValue(ShowInEditModeProperty, value); }
        }

        /// <summary>Gets or sets the StorePermanent state.</summary>
        /// <value>The StorePermanent state.</value>
        public bool StorePermanent
        {
            get { return (bool)GetValue(StorePermanentProperty); }
            set { SetValue(StorePermanentProperty, value); }
        }

        /// <summary>Gets or sets the SuffixText.</summary>
        /// <value>The SuffixText value.</value>
        public string SuffixText
        {
            get { return (string)GetValue(SuffixTextProperty); }
            set { SetValue(SuffixTextProperty, value); }
        }

        /// <summary>Gets or sets the ValueType.</summary>
        /// <value>The ValueType value.</value>
        public ExtendedTextBoxValueType ValueType
        {
            get { return (ExtendedTextBoxValueType)GetValue(ValueTypeProperty); }
            set { SetValue(ValueTypeProperty, value); }
        }

        #endregion Public Properties

        #region Internal Methods

        /// <summary>Converts the increment into its string value.</summary>
        /// <param name="increment">The increment.</param>
        /// <returns>The string value of the increment.</returns>
        internal static string Convert(ExtendedTextBoxIncrement increment)
        {
            // Maps each increment to the text parsed by increaseDecrease. The fractional values
            // are formatted with the current culture, so the decimal separator matches what
            // double.Parse expects there: 0.1 becomes "0,1" under a comma culture.
            switch (increment)
            {
                case ExtendedTextBoxIncrement.I1000:
                    return "1000";

                case ExtendedTextBoxIncrement.I100:
                    return "100";

                case ExtendedTextBoxIncrement.I10:
                    return "10";

                case ExtendedTextBoxIncrement.I1:
                    return "1";

                case ExtendedTextBoxIncrement.D1:
                    return string.Format("{0}", 0.1);

                case ExtendedTextBoxIncrement.D01:
                    return string.Format("{0}", 0.01);

                case ExtendedTextBoxIncrement.D001:
                    return string.Format("{0}", 0.001);

                // Any other value yields null. long.Parse or double.Parse then throws on it, the
                // catch in increaseDecrease swallows that, and the step has no effect.
                default:
                    // For Compiler
                    return null;
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>Increments the value in first statement and decrements it in the second one. The increment or decrement value is calculated with increment * factor.</summary>
        /// <param name="increment">The increment.</param>
        /// <param name="factor">The factor.</param>
        private void increaseDecrease(string increment, int factor)
        {
            // Steps only when Text is data-bound. Any parse failure leaves Text and the source
            // unchanged, because the exception is swallowed: empty or non-numeric text, or a
            // fractional increment such as "0.1" with ValueType Integer.
            try
            {
                BindingExpression bindingExpression = GetBindingExpression(TextProperty);
                if (bindingExpression != null)
                {
                    switch (ValueType)
                    {
                        case ExtendedTextBoxValueType.Integer:
                            {
                                // The D format writes a plain signed integer: "12" with increment
                                // "10" and factor -1 gives "2".
                                long value = long.Parse(Text);
                                long incrementValue = long.Parse(increment);
                                Text = string.Format("{0:D}", value + (factor * incrementValue));
                                break;
                            }

                        case ExtendedTextBoxValueType.Hex:
                            {
                                // Both the text and the increment are read as hex, so increment
                                // "10" means 16: "FF" plus "10" gives "10F". The X format writes
                                // upper case without a prefix, and a negative result prints as its
                                // 64-bit two's complement, e.g. "FFFFFFFFFFFFFFFF" for -1.
                                long value = long.Parse(Text, NumberStyles.HexNumber);
                                long incrementValue = long.Parse(increment, NumberStyles.HexNumber);
                                Text = string.Format("{0:X}", value + (factor * incrementValue));
                                break;
                            }

                        case ExtendedTextBoxValueType.Percentage:
                            {
                                // Percentage is stepped exactly like Double; the text holds the
                                // bare number without a percent sign.
                                double value = double.Parse(Text);
                                double incrementValue = double.Parse(increment);
                                // The format always shows at least two and at most six decimals:
                                // 1.5 plus 0.1 gives "1.60", and 0.1 plus 0.2 gives "0.30" despite
                                // binary rounding.
                                Text = string.Format("{0:0.00####}", value + (factor * incrementValue));
                                break;
                            }

                        case ExtendedTextBoxValueType.Double:
                            {
                                double value = double.Parse(Text);
                                double incrementValue = double.Parse(increment);
                                Text = string.Format("{0:0.00####}", value + (factor * incrementValue));
                                break;
                            }

                        default:
                            // Returns before UpdateSource, so with ValueType None neither the text
                            // nor the bound value changes.
                            return;
                    }

                    // Text was set in code, so the new value is pushed to the source explicitly
                    // and reaches the bound property immediately, whatever the binding's update
                    // trigger.
                    bindingExpression.UpdateSource();
                }
            }
            catch
            {
                // Nothing to do here, just leave possibly wrong input value.
            }
        }

        #endregion Private Methods
    }
}
