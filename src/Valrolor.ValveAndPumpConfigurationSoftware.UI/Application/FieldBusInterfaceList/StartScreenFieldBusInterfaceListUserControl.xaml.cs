using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList
{
    /// <summary>
    /// Interaction logic for StartScreenFieldBusInterfaceListUserControl.xaml
    /// </summary>
    public partial class StartScreenFieldBusInterfaceListUserControl : UserControl
    {
        #region Constructors ...

        /// <summary>
        /// Creates a new instance of the <see cref="StartScreenFieldBusInterfaceListUserControl"/> 
        /// class.
        /// </summary>
        public StartScreenFieldBusInterfaceListUserControl()
        {
            // This loads the XAML, so named elements are not available before this call returns.
            InitializeComponent();
        }

        #endregion
    }
}
