namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Options
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for OptionsUserControl.xaml.
    /// </summary>
    public partial class OptionsUserControl : UserControl
    {
        #region Properties

        /// <summary>
        /// The Note Dependency Property.
        /// </summary>
        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register("Note", typeof(string), typeof(OptionsUserControl));

        /// <summary>
        /// Gets or sets the Note property. This dependency property indicates the message to be shown in the note section.
        /// </summary>
        public string Note
        {
            // Bindings and XAML call GetValue/SetValue directly and bypass this wrapper, so logic
            // added here would not run. Note defaults to null because no metadata is registered.
            get { return (string)GetValue(NoteProperty); }
            set { SetValue(NoteProperty, value); }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsUserControl" /> class.
        /// </summary>
        public OptionsUserControl()
        {
            this.InitializeComponent();
        }
    }
}
