using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList
{

    /// <summary>
    /// Interaction logic for FieldBusInterfaceUserControl.xaml
    /// </summary>
    public partial class FieldBusInterfaceUserControl : UserControl
    {
        #region Constructors ...

        /// <summary>
        /// Creates a new instance of the <see cref="FieldBusInterfaceUserControl"/> class.
        /// </summary>
        public FieldBusInterfaceUserControl()
        {
            // This loads the XAML, so named elements are not available before this call.
            InitializeComponent();
        }

        #endregion
    }
}
