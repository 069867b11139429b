/*
 * Code-behind for the export window, which binds it to the parent's export view model and resets
 * that model each time a window is created.
 */
using System.Windows;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    /// <summary>
    ///     Interaction logic for DataLoggerExportWindow.xaml
    /// </summary>
    public partial class DataLoggerExportWindow
    {
        public DataLoggerExportWindow(DataLoggerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel.DataLoggerExportViewModel;
            // Runs after DataContext is set, clearing the old error and cached path so the stored
            // path is read again.
            viewModel.DataLoggerExportViewModel.Initialize();
        }
    }
}
