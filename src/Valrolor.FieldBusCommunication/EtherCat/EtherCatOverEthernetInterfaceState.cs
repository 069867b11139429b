/*
 * Interface lifecycle states, which add Fail to the start and stop cycle.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    public enum EtherCatOverEthernetInterfaceState
    {
        Stopped,               
        Starting,
        Started,
        Stopping,
        Fail
    }
}
