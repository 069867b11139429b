using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.EngineeringInterface
{
    /// <summary>
    /// Interaction logic for EngineeringInterfaceHeaderUserControl.xaml
    /// </summary>
    public partial class EngineeringInterfaceHeaderUserControl : UserControl
    {
        /// <summary>
        /// Header has no logic. Its XAML holds only the CAN messages check box.
        /// </summary>
        public EngineeringInterfaceHeaderUserControl()
        {
            InitializeComponent();
        }
    }
}
