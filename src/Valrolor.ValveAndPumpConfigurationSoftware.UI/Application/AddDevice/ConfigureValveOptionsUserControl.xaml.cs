/*
 * Code-behind for the valve options panel that only loads its XAML layout; it sets no data
 * context, so it uses the one inherited from its parent element.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using telrotia.DataStorage;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Interaction logic for ConfigureValveOptionsUserControl.xaml
    /// </summary>
    public partial class ConfigureValveOptionsUserControl : UserControl
    {
        public ConfigureValveOptionsUserControl()
        {
            InitializeComponent();
        }
    }
}
