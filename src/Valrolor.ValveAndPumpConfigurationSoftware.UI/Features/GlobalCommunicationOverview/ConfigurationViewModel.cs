/*
 * Provides one shared command that opens the transmission configuration window, enabled only while
 * the gateway has a CANopen interface.
 */
using System.Linq;

using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    public class ConfigurationViewModel : ViewModelBase
    {
        static ConfigurationViewModel()
        {
            // The first delegate decides whether the command can run; it becomes true once any
            // interface of type CanOpenInterface is present.
            ShowConfigurationOverlayWindowCommand = new DelegateCommand(() => FieldBusGateway.Current.FieldBusInterfaces.OfType<CanOpenInterface>().Any(),
                () =>
                {
                    ShowDialogWindow(new ConfigurationWindow(), App.CurrentApp.MainWindow);
                });
        }

        public static DelegateCommand ShowConfigurationOverlayWindowCommand { get; private set; }
    }
}
