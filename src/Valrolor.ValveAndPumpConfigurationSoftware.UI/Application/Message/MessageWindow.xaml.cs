using System;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Message
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml. The DataContext is a MessageWindowViewModel.
    /// </summary>
    public partial class MessageWindow : ValrolorWindow
    {
        /// <summary>
        /// onClose (may be null) runs once the window has closed, whichever way it was closed.
        /// </summary>
        public MessageWindow(Action onClose)
        {
            InitializeComponent();

            Closed += (s, a) => onClose?.Invoke();
        }
    }
}
