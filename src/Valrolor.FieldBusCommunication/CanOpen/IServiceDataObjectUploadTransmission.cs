namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// SDO transfer that reads an object dictionary entry from the server; AbortCode is null unless
    /// the transfer was aborted.
    /// </summary>
    public interface IServiceDataObjectUploadTransmission : IServiceDataObjectTransmission
    {
    }
}
