/*
 * Abstract base for log entries carrying message text, which subclasses may reset.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.LayerSettingServices
{
    public abstract class LogMessage
    {
        protected LogMessage(string message)
        {
            Message = message;
        }

        public string Message { get; protected set; }
    }
}
