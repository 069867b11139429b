/*
 * Client subcommand values that tell the initiate and end steps of a block download apart.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum ServiceDataObjectDownloadClientSubCommand
    {
        InitiateDownloadRequest = 0x00,
        EndBlockDownloadRequest = 0x01
    }
}
