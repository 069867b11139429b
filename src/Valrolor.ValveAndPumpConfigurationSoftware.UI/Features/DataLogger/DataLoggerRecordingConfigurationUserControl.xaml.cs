/*
 * Code-behind for the recording configuration control; it only loads its XAML, and its behaviour
 * comes from the markup and its data bindings.
 */
using System.Windows.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    /// <summary>
    ///     Interaction logic for DataLoggerRecordingConfigurationUserControl.xaml
    /// </summary>
    public partial class DataLoggerRecordingConfigurationUserControl
    {
        public DataLoggerRecordingConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
