/*
 * Builds the add-device window from its XAML and gives each new window its own fresh
 * AddDeviceViewModel as data context.
 */
using System.Windows;
using Valrolor.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Interaction logic for AddDeviceWindow.xaml
    /// </summary>
    public partial class AddDeviceWindow : ValrolorWindow
    {
        public AddDeviceWindow()
        {
            InitializeComponent();
            DataContext = new AddDeviceViewModel();
        }
    }
}
