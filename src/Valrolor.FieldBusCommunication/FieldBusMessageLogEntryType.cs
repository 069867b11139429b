/*
 * Direction of a logged fieldbus message: sent or received.
 */
namespace Valrolor.FieldBusCommunication
{
    public enum FieldBusMessageLogEntryType
    {
        SendMessage,
        ReceivedMessage
    }
}
