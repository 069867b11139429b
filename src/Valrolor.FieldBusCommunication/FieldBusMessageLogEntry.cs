namespace Valrolor.FieldBusCommunication
{
    /// <summary>
    /// One message of a transmission's log and whether it was sent or received.
    /// </summary>
    public class FieldBusMessageLogEntry
    {
        public FieldBusMessageLogEntry(FieldBusMessage message, FieldBusMessageLogEntryType type)
        {
            Message = message;
            Type = type;
        }

        public FieldBusMessage Message { get; private set; }

        public FieldBusMessageLogEntryType Type { get; private set; }
    }
}
