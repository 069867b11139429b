/*
 * Communication lifecycle, in which Starting and Stopping are the transitions between Stopped and
 * Started.
 */
namespace Valrolor.FieldBusCommunication
{
    public enum CommunicationState
    {
        Stopped,
        Starting,
        Started,
        Stopping
    }
}
