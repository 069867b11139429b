using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList
{

    /// <summary>
    /// Interaction logic for MainScreenFieldBusInterfaceListUserControl.xaml
    /// </summary>
    public partial class MainScreenFieldBusInterfaceListUserControl : UserControl
    {
        #region Constructors ...

        /// <summary>
        /// Creates a new instance of the <see cref="MainScreenFieldBusInterfaceListUserControl"/> class.
        /// </summary>
        public MainScreenFieldBusInterfaceListUserControl()
        {
            // This loads the XAML, so named elements are not available before this call returns.
            InitializeComponent();
        }

        #endregion
    }
}
