/*
 * Code-behind for the data logger header control; it only loads the XAML, and any behaviour comes
 * from the markup and its bindings.
 */
using System.Windows;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    /// <summary>
    ///     Interaction logic for DataLoggerHeaderUserControl.xaml
    /// </summary>
    public partial class DataLoggerHeaderUserControl
    {
        public DataLoggerHeaderUserControl()
        {
            InitializeComponent();
        }
    }
}
