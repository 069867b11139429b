/*
 * Whether a message has been sent, received, or neither yet.
 */
namespace Valrolor.FieldBusCommunication
{
    public enum FieldBusMessageState
    {
        None,
        Send,
        Received
    }
}
