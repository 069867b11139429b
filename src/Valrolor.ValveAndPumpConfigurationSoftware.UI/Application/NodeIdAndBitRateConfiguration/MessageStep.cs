/*
 * A ChangeStep that does no bus work and only carries headline text. Execute always returns true,
 * and every change to Message or Suffix rebuilds ExecutionLogMessage as Message, a space, then
 * Suffix.
 */
using Valrolor.Common;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    public class MessageStep : ChangeStep
    {
        #region private fields
        private LocalizedString? _message;
        private LocalizedString? _suffix;

        #endregion

        #region Constructors

        public MessageStep(
            LocalizedString? message = null,
            LocalizedString? suffix = null)
        {
            Message = message;
            Suffix = suffix;
            // Every MessageStep is marked as a headline message.
            IsHeadlineMessage = true;
        }

        #endregion


        #region Properties

        public LocalizedString? Message
        {

            get => _message;
            set
            {
                _message = value;
                // The lambda reads the Message and Suffix properties each time it runs, so it
                // combines their values at that moment rather than their values when the setter
                // ran.
                ExecutionLogMessage = new LocalizedString(() => { return Message.ToString() + " " + Suffix.ToString(); });
            }

        }

        public LocalizedString? Suffix
        {

            get => _suffix;
            set
            {
                _suffix = value;
                ExecutionLogMessage = new LocalizedString(() => { return Message.ToString() + " " + Suffix.ToString(); });
            }
        }

        #endregion

        #region Public Methods

        public override bool Execute()
        {
            return true;
        }
        #endregion
    }
}
