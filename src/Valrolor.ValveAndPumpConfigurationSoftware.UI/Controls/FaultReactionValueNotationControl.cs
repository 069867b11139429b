using System.Windows;
using System.Windows.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Control containing a combobox and an extra checkbox.
    /// </summary>
    public class FaultReactionValueNotationControl : ValueNotationControl
    {
        #region Constructors

        /// <summary>
        /// Initializes the <see cref="FaultReactionValueNotationControl"/> class.
        /// </summary>
        static FaultReactionValueNotationControl()
        {
            // These are attached properties, so they can be set on any element, for example in a
            // style, and read from the template. The default false shows both the checkbox and the
            // combobox.
            HideCheckBoxProperty = DependencyProperty.RegisterAttached("HideCheckBox", typeof(bool), typeof(FaultReactionValueNotationControl), new PropertyMetadata(false));
            HideComboBoxProperty = DependencyProperty.RegisterAttached("HideComboBox", typeof(bool), typeof(FaultReactionValueNotationControl), new PropertyMetadata(false));
            // The template is looked up by this type, and it decides what the two hide flags
            // actually collapse.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FaultReactionValueNotationControl), new FrameworkPropertyMetadata(typeof(FaultReactionValueNotationControl)));
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Identifies the HideCheckBox attached property.
        /// </summary>
        public static readonly DependencyProperty HideCheckBoxProperty;

        /// <summary>
        /// Identifies the HideComboBox attached property.
        /// </summary>
        public static readonly DependencyProperty HideComboBoxProperty;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets a value whether the checkbox is hidden.
        /// </summary>
        /// <param name="obj">The dependency object.</param>
        /// <returns>True, if hidden, otherwise false.</returns>
        public static bool GetHideCheckBox(DependencyObject obj)
        {
            // This works on any DependencyObject, not only on this control, which is what allows
            // the flags to be set on containers or items.
            return (bool)obj.GetValue(HideCheckBoxProperty);
        }

        /// <summary>
        /// Sets a value whether the checkbox is hidden.
        /// </summary>
        /// <param name="obj">The dependency object.</param>
        /// <param name="value">True to hide, otherwise false.</param>
        public static void SetHideCheckBox(DependencyObject obj, bool value)
        {
            // The value is stored on the given object, not on this control, so the template must
            // read it from that object.
            obj.SetValue(HideCheckBoxProperty, value);
        }

        /// <summary>
        /// Gets a value whether the combobox is hidden.
        /// </summary>
        /// <param name="obj">The dependency object.</param>
        /// <returns>True, if hidden, otherwise false.</returns>
        public static bool GetHideComboBox(DependencyObject obj)
        {
            return (bool)obj.GetValue(HideComboBoxProperty);
        }

        /// <summary>
        /// Sets a value whether the combobox is hidden.
        /// </summary>
        /// <param name="obj">The dependency object.</param>
        /// <param name="value">True to hide, otherwise false.</param>
        public static void SetHideComboBox(DependencyObject obj, bool value)
        {
            obj.SetValue(HideComboBoxProperty, value);
        }

        #endregion Methods
    }
}
