/*
 * Defines one static command that opens an About window, passing the application's main window to
 * ShowWindow; the static constructor creates the command once.
 */
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.About
{
    public class AboutViewModel : ViewModelBase
    {
        static AboutViewModel()
        {
            ShowAboutWindowCommand = new DelegateCommand(() => ShowWindow(() => new AboutWindow(), App.CurrentApp.MainWindow, true));
        }

        public static DelegateCommand ShowAboutWindowCommand { get; private set; }
    }
}
