/*
 * Abstracts showing a WPF message box and returns the user's MessageBoxResult. defaultReturn is
 * optional only in the overload that takes an owner window.
 */
using System.Windows;

namespace Valrolor.Common
{
    public interface IMsgBoxService
    {
        MessageBoxResult Show(string msgBoxText, string msgBoxTitle, MessageBoxButton msgBoxButton, MessageBoxImage msgBoxImage, MessageBoxResult defaultReturn);

        MessageBoxResult Show(Window owner, string msgBoxText, string msgBoxTitle, MessageBoxButton msgBoxButton, MessageBoxImage msgBoxImage, MessageBoxResult defaultReturn = MessageBoxResult.None);
    }
}
