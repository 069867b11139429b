/*
 * Holds the fixed content a MessageWindow shows. Every value is set once in the constructor and
 * cannot change later, so the view never needs change notifications.
 */
using System.Collections.ObjectModel;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Message
{
    /// <summary>
    /// The title, message, optional details and buttons a MessageWindow shows.
    /// </summary>
    public class MessageWindowViewModel
    {
        public MessageWindowViewModel(LocalizedString title, LocalizedString message, LocalizedString? details = null, params MessageWindowButton[] buttons)
        {
            Title = title;
            Message = message;
            Details = details;
            // Only an explicit null array reaches this fallback, because params gives an empty
            // array when no buttons are passed. Buttons is therefore never null.
            Buttons = new ReadOnlyCollection<MessageWindowButton>(buttons ?? new MessageWindowButton[0]);
        }

        public LocalizedString Title { get; }

        public LocalizedString Message { get; }

        public LocalizedString? Details { get; }

        public ReadOnlyCollection<MessageWindowButton> Buttons { get; }
    }
}
