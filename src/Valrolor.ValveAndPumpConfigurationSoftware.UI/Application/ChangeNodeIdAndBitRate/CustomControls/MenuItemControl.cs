/*
 * A lookless WPF control that exposes a headline, a description, an optional note, and a command
 * with its parameter as dependency properties, so a XAML template can bind to and style them. The
 * static constructor sets the default style key to this type, so the control's look comes from a
 * theme style keyed by MenuItemControl rather than from the base Control. Each CLR property only
 * wraps GetValue and SetValue, so bindings and styles that set the dependency property directly
 * never pass through these accessors.
 */
using System.Windows;
using System.Windows.Input;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeNodeIdAndBitRate.CustomControls
{
    public class MenuItemControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// Headline and Description default to an empty string, while Note defaults to null, so a
        /// template can tell an absent note from an empty one.
        /// </summary>
        public static readonly DependencyProperty HeadlineProperty = DependencyProperty.Register("Headline", typeof(string), typeof(MenuItemControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(MenuItemControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register("Note", typeof(string), typeof(MenuItemControl), new PropertyMetadata(null));

        /// <summary>
        /// Command and CommandParameter default to null. Nothing in this class executes the
        /// command; it is only held here for binding.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItemControl), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuItemControl), new PropertyMetadata(null));

        static MenuItemControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemControl), new FrameworkPropertyMetadata(typeof(MenuItemControl)));
        }

        public string Headline
        {
            get
            {
                return (string)GetValue(HeadlineProperty);
            }
            set
            {
                SetValue(HeadlineProperty, value);
            }
        }

        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }

        public string Note
        {
            get
            {
                return (string)GetValue(NoteProperty);
            }
            set
            {
                SetValue(NoteProperty, value);
            }
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }
            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }
    }
}
