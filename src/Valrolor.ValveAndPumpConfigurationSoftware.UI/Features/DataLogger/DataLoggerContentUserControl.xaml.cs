/*
 * Code-behind for the data logger content control, which only loads its XAML-defined component
 * tree.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    /// <summary>
    /// Interaktionslogik für DataLoggerContentUserControl.xaml
    /// </summary>
    public partial class DataLoggerContentUserControl : UserControl
    {
        public DataLoggerContentUserControl()
        {
            InitializeComponent();
        }
    }
}
