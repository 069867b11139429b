/*
 * A templated control that tracks one selected signal conditioning and updates a named toggle
 * button in its template whenever that selection changes. The button is checked when the selection
 * is the control's own data context, and enabled only while nothing is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings.CustomControls
{
    public class SignalConditioningControl : Control
    {
        public static readonly DependencyProperty SelectedSignalConditioningProperty;

        static SignalConditioningControl()
        {
            SignalConditioningControl.SelectedSignalConditioningProperty = DependencyProperty.Register(nameof (SelectedSignalConditioning), typeof (SignalConditioning), typeof (SignalConditioningControl), new PropertyMetadata((object) null, new PropertyChangedCallback(SignalConditioningControl.onSelectedSignalConditioningChanged)));
            // Points the default style key at this type so that the theme style for
            // SignalConditioningControl supplies the template holding the toggle button.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (SignalConditioningControl), new FrameworkPropertyMetadata(typeof (SignalConditioningControl)));
        }

        public SignalConditioning SelectedSignalConditioning
        {
            get => (SignalConditioning) this.GetValue(SignalConditioningControl.SelectedSignalConditioningProperty);
            set => this.SetValue(SignalConditioningControl.SelectedSignalConditioningProperty, value);
        }

        private static void onSelectedSignalConditioningChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            // Does nothing if the template is not applied yet or lacks the toggle part. Because
            // this runs only on a change, a selection made before that point is not shown on the
            // button.
            if (!(sender is SignalConditioningControl conditioningControl) || conditioningControl.Template == null || !(conditioningControl.Template.FindName("PART_SignalConditioningToggleButton", conditioningControl) is ToggleButton toggleButton))
                return;
            toggleButton.IsChecked = new bool?((object) conditioningControl.SelectedSignalConditioning == (conditioningControl.DataContext as SignalConditioning));
            // Once anything is selected, every such button is disabled, the checked one included,
            // until the selection is cleared.
            toggleButton.IsEnabled = conditioningControl.SelectedSignalConditioning == null;
        }
    }
}
