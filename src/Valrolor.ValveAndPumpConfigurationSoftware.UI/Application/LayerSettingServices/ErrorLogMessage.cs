/*
 * LogMessage subtype with no members of its own; only its type sets it apart.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.LayerSettingServices
{
    public class ErrorLogMessage : LogMessage
    {
        public ErrorLogMessage(string message) : base(message)
        {
        }
    }
}
