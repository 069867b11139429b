/*
 * Lets callers show a WPF message box through an interface and get the MessageBoxResult back.
 */
using System.Windows;

namespace Valrolor.Common
{
    public interface IMsgBoxService
        {
            MessageBoxResult Show(string msgBoxText, string msgBoxTitle, MessageBoxButton msgBoxButton, MessageBoxImage msgBoxImage, MessageBoxResult defaultReturn);
        }
}
