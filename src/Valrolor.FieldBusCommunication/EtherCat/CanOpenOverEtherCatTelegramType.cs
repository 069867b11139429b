/*
 * Kinds of CANopen telegram carried in an EtherCAT mailbox: emergency, service data, process data,
 * remote requests and service data information, plus Unknown.
 */
namespace Valrolor.FieldBusCommunication.EtherCat
{
    public enum CanOpenOverEtherCatTelegramType
    {
        Unknown,
        EmergencyMessage,
        ServiceDataObjectRequest,
        ServiceDataObjectResponse,
        TransmitProcessDataObject,
        ReceiveProcessDataObject,
        RemoteTransmissionRequestForTransmitProcessDataObject,
        RemoteTransmissionRequestForReceiveProcessDataObject,
        ServiceDataObjectInformation       
    }
}
