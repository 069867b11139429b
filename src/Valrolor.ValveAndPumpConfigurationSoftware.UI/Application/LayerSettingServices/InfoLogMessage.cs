/*
 * LogMessage subtype that only forwards its text to the base constructor.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.LayerSettingServices
{
    public class InfoLogMessage : LogMessage
    {
        public InfoLogMessage(string message) : base(message)
        {
        }
    }
}
