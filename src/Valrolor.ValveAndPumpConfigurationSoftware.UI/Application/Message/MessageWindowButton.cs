using System;
using System.Windows;
using Valrolor.Common;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Message
{
    /// <summary>
    /// One button of a MessageWindow. Its Command takes the window as parameter: it runs the
    /// action (null runs nothing) and then closes the window.
    /// </summary>
    public class MessageWindowButton
    {
        public MessageWindowButton(Action action, LocalizedString text, bool isDefaultButton = false, bool isCancelButton = false)
        {
            Text = text;
            IsDefault = isDefaultButton;
            IsCancel = isCancelButton;
            Command = new DelegateCommand<Window>(x =>
            {
                action?.Invoke();
                x?.Close();
            });
        }

        public LocalizedString Text { get; }

        public bool IsDefault { get; }

        public bool IsCancel { get; }

        public DelegateCommand<Window> Command { get; }
    }
}
