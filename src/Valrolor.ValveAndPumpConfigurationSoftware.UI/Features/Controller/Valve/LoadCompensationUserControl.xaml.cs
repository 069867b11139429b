using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller.Valve
{
    /// <summary>
    /// Interaction logic for LoadCompensationUserControl.xaml
    /// </summary>
    public partial class LoadCompensationUserControl : UserControl
    {
        #region Attached Properties

        /// <summary>
        /// Dependency Property getting if the User Control is expanded
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(LoadCompensationUserControl),
            new PropertyMetadata(false));

        /// <summary>
        /// Boolean value indicating if the <see cref="LoadCompensationUserControl"/> is expanded.
        /// </summary>
        public bool IsExpanded
        {
            // Defaults to false, so the control reports not expanded until a setter or binding
            // changes it. The registration is owned by this type alone.
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        #endregion Attached Properties

        #region Standard controller methods

        // Initializes a new instance of the LoadCompensationUserControl class.
        public LoadCompensationUserControl()
        {
            // Builds the XAML layout, including any bindings to IsExpanded. Named elements stay
            // null until this call.
            InitializeComponent();
        }

        #endregion Standard controller methods
    }
}
