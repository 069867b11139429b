using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Sensors
{
    /// <summary>
    /// The sensors area beside the controller; the controller content lays itself out around its
    /// size.
    /// </summary>
    public partial class SensorsContentUserControl : UserControl
    {
        public SensorsContentUserControl()
        {
            InitializeComponent();
        }
    }
}
