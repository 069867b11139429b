/*
 * Renders a communication log as text. Each message goes on its own line, indented two spaces and
 * ended with CR LF; a log with no messages gives an empty string.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public class CommunicationLogEntityCommandResult : CommandResult
    {
        public CommunicationLogEntityCommandResult(CommunicationLogEntity communicationLogEntity)
        {
            this.CommunicationLogEntity = communicationLogEntity;
        }
        
        public CommunicationLogEntity CommunicationLogEntity { get; }
        
        public override string ToString()
        {
            var result = "";
            foreach(var m in this.CommunicationLogEntity.Messages)
            {
                result += $"  {m}\r\n";
            }
            return result;
        }
    }
}
