/*
 * Receiver that Logger passes each stamped LogEntry to through Add.
 */
namespace Valrolor.Common.Logging
{
    public interface ILogHandler
        {
            #region public members
            
            void Add(LogEntry logEntry);

            #endregion
        }
}
