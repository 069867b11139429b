/*
 * Window that creates its own view model as data context and, when closed, disposes it and clears
 * the data context.
 */
using System.Windows;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.LayerSettingServices
{
    public partial class LayerSettingServicesWindow : ValrolorWindow
    {
        public LayerSettingServicesWindow()
        {
            InitializeComponent();
            this.DataContext = new LayerSettingServicesViewModel();

            Closed += (s, a) =>
            {
                if (DataContext is LayerSettingServicesViewModel viewModel)
                {
                    viewModel.Dispose();
                }
                // Cleared so bindings release the disposed view model.
                DataContext = null;
            };
        }
    }
}
