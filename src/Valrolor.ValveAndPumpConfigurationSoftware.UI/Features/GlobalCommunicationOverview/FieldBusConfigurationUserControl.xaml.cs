/*
 * Code-behind for the per-interface field bus configuration control; its layout and bindings come
 * from the XAML.
 */
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    public partial class FieldBusConfigurationUserControl
    {
        public FieldBusConfigurationUserControl()
        {
            InitializeComponent();
        }
    }
}
