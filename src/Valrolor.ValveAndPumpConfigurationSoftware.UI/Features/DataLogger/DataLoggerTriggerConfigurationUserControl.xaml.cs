/*
 * Code-behind for the trigger configuration control; it only loads its XAML, and its behaviour
 * comes from the markup and its data bindings.
 */
using System.Windows.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    /// <summary>
    ///     Interaction logic for DataLoggerTriggerConfigurationUserControl.xaml
    /// </summary>
    public partial class DataLoggerTriggerConfigurationUserControl
    {
        public DataLoggerTriggerConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
