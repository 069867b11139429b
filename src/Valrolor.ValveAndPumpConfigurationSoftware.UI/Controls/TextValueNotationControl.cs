/*
 * Templated text-entry variant of ValueNotationControl. Its dependency properties (prefix and
 * suffix text, a regular expression, a paste trim string, the value type and text alignment) are
 * for the control template to bind, and the static constructor points WPF at the style for this
 * type. SetFocus moves keyboard focus into the template's PART_TextBox and selects its text
 * shortly afterwards. When OnErrorAdornerShown runs, the control refocuses and asks its
 * TextValueNotationViewModel data context to put back the text that was just committed.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class TextValueNotationControl : ValueNotationControl
    {
        public static readonly DependencyProperty PrefixTextProperty = DependencyProperty.Register("PrefixText", typeof(String), typeof(TextValueNotationControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SuffixTextProperty = DependencyProperty.Register("SuffixText", typeof(String), typeof(TextValueNotationControl), new PropertyMetadata(null));
        public static readonly DependencyProperty RegularExpressionProperty = DependencyProperty.Register("RegularExpression", typeof(String), typeof(TextValueNotationControl), new PropertyMetadata(null));
        public static readonly DependencyProperty PasteTrimStringProperty = DependencyProperty.Register("PasteTrimString", typeof(String), typeof(TextValueNotationControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(ExtendedTextBoxValueType), typeof(TextValueNotationControl), new PropertyMetadata(ExtendedTextBoxValueType.None));
        public static readonly DependencyProperty HorizontalTextContentAlignmentProperty = DependencyProperty.Register("HorizontalTextContentAlignment", typeof(HorizontalAlignment), typeof(TextValueNotationControl), new PropertyMetadata(HorizontalAlignment.Stretch));
        public String PrefixText { get { return (String)GetValue(PrefixTextProperty); } set { SetValue(PrefixTextProperty, value); } }
        public String SuffixText { get { return (String)GetValue(SuffixTextProperty); } set { SetValue(SuffixTextProperty, value); } }
        public String RegularExpression { get { return (String)GetValue(RegularExpressionProperty); } set { SetValue(RegularExpressionProperty, value); } }
        public String PasteTrimString { get { return (String)GetValue(PasteTrimStringProperty); } set { SetValue(PasteTrimStringProperty, value); } }
        public ExtendedTextBoxValueType ValueType { get { return (ExtendedTextBoxValueType)GetValue(ValueTypeProperty); } set { SetValue(ValueTypeProperty, value); } }
        public HorizontalAlignment HorizontalTextContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalTextContentAlignmentProperty); } set { SetValue(HorizontalTextContentAlignmentProperty, value); } }

        static TextValueNotationControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextValueNotationControl), new FrameworkPropertyMetadata(typeof(TextValueNotationControl)));
        }

        public void SetFocus()
        {
            Focus();
            // Template is null until a template is set, and FindName yields null when the part is
            // missing or is not an ExtendedTextBox; the null-conditional calls then do nothing,
            // including the delayed SelectAll.
            var extendedTextBox = (Template?.FindName("PART_TextBox", this) as ExtendedTextBox);
            extendedTextBox?.Focus();

            // Hack:
            // Damit beim Pop-Up-Fenster nach einem Error das Textfeld angewählt wird, muss der Anwahl ein 50ms-Sleep vorrangestellt werden.
            // Der Thred muss daher out-of-band ausgeführt werden (deswegen auch der Dispatcher.Invoke).
            new Thread(new ThreadStart(() => { Thread.Sleep(50); Dispatcher.Invoke(() => extendedTextBox?.SelectAll()); })).Start();

        }

        internal override void OnErrorAdornerShown()
        {
            // RestoreCommitValue acts only when this view model made the last commit and that
            // commit's text has not yet been cleared, which happens one second after EditText is
            // set. If DataContext is not a TextValueNotationViewModel, nothing is restored.
            SetFocus();
            (DataContext as TextValueNotationViewModel)?.RestoreCommitValue();
        }
    }
}
