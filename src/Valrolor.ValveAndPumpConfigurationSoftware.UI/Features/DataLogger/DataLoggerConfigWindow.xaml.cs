/*
 * Hosts the data logger configuration window. Its XAML bindings resolve against the
 * DataLoggerViewModel given to the constructor, which is set as DataContext after the components
 * load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    /// <summary>
    /// Interaction logic for DataLoggerConfigWindow.xaml
    /// </summary>
    public partial class DataLoggerConfigWindow : ValrolorWindow
    {
        public DataLoggerConfigWindow(DataLoggerViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }
    }
}
