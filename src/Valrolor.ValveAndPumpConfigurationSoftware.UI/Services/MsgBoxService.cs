/*
 * Shows message boxes through the WPF MessageBox and returns the button the user chose.
 */
using System.Windows;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Services
{
    /// <summary>
    /// IMsgBoxService through the WPF MessageBox; App registers it with Ioc at start-up.
    /// </summary>
    public class MsgBoxService : IMsgBoxService
    {
        public MessageBoxResult Show(string msgBoxText, string msgBoxTitle, MessageBoxButton msgBoxButton, MessageBoxImage msgBoxImage, MessageBoxResult defaultReturn)
        {
            return MessageBox.Show(msgBoxText, msgBoxTitle, msgBoxButton, msgBoxImage, defaultReturn);
        }

        public MessageBoxResult Show(Window owner, string msgBoxText, string msgBoxTitle, MessageBoxButton msgBoxButton, MessageBoxImage msgBoxImage, MessageBoxResult defaultReturn = MessageBoxResult.None)
        {
            // A null owner falls back to an ownerless box, so callers can pass a window that may
            // not exist instead of checking it themselves.
            return owner == null
                ? MessageBox.Show(msgBoxText, msgBoxTitle, msgBoxButton, msgBoxImage, defaultReturn)
                : MessageBox.Show(owner, msgBoxText, msgBoxTitle, msgBoxButton, msgBoxImage, defaultReturn);
        }
    }
}
