namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// SDO transfer that writes an object dictionary entry to the server; AbortCode is null unless
    /// the transfer was aborted.
    /// </summary>
    public interface IServiceDataObjectDownloadTransmission : IServiceDataObjectTransmission
    {
    }
}
